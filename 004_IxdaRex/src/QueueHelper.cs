/*
 * Splits one text item at '=' into a property and a value; BuilderProvider beside it is an empty
 * class.
 */
using System;

namespace IxdaRex
{
    class QueueHelper
    {
        string property;
        string value;

        public QueueHelper(string item)
        {
            string[] pair = item.Split(new char[]{'='});
            // Only an item with exactly one '=' sets both; "a=b=c" splits into three parts and "a"
            // into one, leaving Property and Value null.
            if (pair.Length == 2) {
                Property = pair[0];
                Value = pair[1];
            }
        }

        public string Property
        {
            get { return property; }
            set { property = value; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
    public class BuilderProvider
    {
        public BuilderProvider()
        {
        }
    }
}
