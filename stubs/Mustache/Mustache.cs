// Stand-in for the Mustache templating library (not served by any registry). Templates hold
// {{key}} (a dotted path, or "this"), {{key:format}}, {{#if key}}...{{#else}}...{{/if}},
// {{#each key}}...{{/each}} and {{! comments}}. Text outside tags is written as it stands, so
// backslashes before a tag stay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Mustache
{
    public class KeyFoundEventArgs : EventArgs
    {
        public KeyFoundEventArgs(string key, object substitute)
        {
            Key = key;
            Substitute = substitute;
        }

        public string Key { get; }

        /// <summary>The text written in the tag's place; handlers may replace it.</summary>
        public object Substitute { get; set; }
    }

    public class FormatCompiler
    {
        /// <summary>Leaves the template's own line breaks out of the output.</summary>
        public bool RemoveNewLines { get; set; }

        public Generator Compile(string template)
        {
            var text = template ?? string.Empty;
            if (RemoveNewLines)
                text = text.Replace("\r", string.Empty).Replace("\n", string.Empty);
            int position = 0;
            var nodes = Parse(text, ref position, null);
            return new Generator(nodes);
        }

        static List<Node> Parse(string text, ref int position, string closing)
        {
            var nodes = new List<Node>();
            while (position < text.Length)
            {
                int open = text.IndexOf("{{", position, StringComparison.Ordinal);
                if (open < 0)
                {
                    nodes.Add(new TextNode(text.Substring(position)));
                    position = text.Length;
                    break;
                }
                if (open > position)
                    nodes.Add(new TextNode(text.Substring(position, open - position)));
                int close = text.IndexOf("}}", open + 2, StringComparison.Ordinal);
                if (close < 0)
                    throw new FormatException("Unclosed tag at " + open);
                var tag = text.Substring(open + 2, close - open - 2).Trim();
                position = close + 2;
                if (tag.StartsWith("!"))
                    continue;
                if (tag.StartsWith("/"))
                {
                    if (tag.Substring(1).Trim() != closing)
                        throw new FormatException("Unexpected {{" + tag + "}}");
                    return nodes;
                }
                if (tag == "#else")
                {
                    if (closing != "if")
                        throw new FormatException("{{#else}} outside {{#if}}");
                    nodes.Add(new ElseNode());
                    continue;
                }
                if (tag.StartsWith("#if ") || tag.StartsWith("#each "))
                {
                    bool isIf = tag.StartsWith("#if ");
                    var key = tag.Substring(isIf ? 4 : 6).Trim();
                    var body = Parse(text, ref position, isIf ? "if" : "each");
                    nodes.Add(isIf ? new IfNode(key, body) : (Node)new EachNode(key, body));
                    continue;
                }
                int colon = tag.IndexOf(':');
                nodes.Add(colon < 0 ? new KeyNode(tag, null) : new KeyNode(tag.Substring(0, colon).Trim(), tag.Substring(colon + 1)));
            }
            if (closing != null)
                throw new FormatException("Missing {{/" + closing + "}}");
            return nodes;
        }
    }

    public class Generator
    {
        readonly List<Node> nodes;

        internal Generator(List<Node> nodes)
        {
            this.nodes = nodes;
        }

        public event EventHandler<KeyFoundEventArgs> KeyFound;

        public string Render(object source)
        {
            var output = new StringBuilder();
            var scope = new Scope(source, null);
            foreach (var node in nodes)
                node.Render(this, scope, output);
            return output.ToString();
        }

        internal string Substitute(string key, string text)
        {
            var args = new KeyFoundEventArgs(key, text);
            KeyFound?.Invoke(this, args);
            return args.Substitute?.ToString() ?? string.Empty;
        }
    }

    sealed class Scope
    {
        public Scope(object value, Scope parent)
        {
            Value = value;
            Parent = parent;
        }

        public object Value { get; }
        public Scope Parent { get; }

        /// <summary>The value of a dotted path, looked up from the innermost scope outwards.</summary>
        public object Find(string key)
        {
            if (key == "this" || key == ".")
                return Value;
            var parts = key.Split('.');
            for (var scope = this; scope != null; scope = scope.Parent)
            {
                if (TryMember(scope.Value, parts[0], out var value))
                {
                    for (int i = 1; i < parts.Length; i++)
                    {
                        if (!TryMember(value, parts[i], out value))
                            return null;
                    }
                    return value;
                }
            }
            return null;
        }

        static bool TryMember(object target, string name, out object value)
        {
            value = null;
            if (target == null)
                return false;
            if (target is IDictionary dictionary)
            {
                if (!dictionary.Contains(name))
                    return false;
                value = dictionary[name];
                return true;
            }
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            var property = target.GetType().GetProperty(name, flags);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                value = property.GetValue(target);
                return true;
            }
            var field = target.GetType().GetField(name, flags);
            if (field != null)
            {
                value = field.GetValue(target);
                return true;
            }
            return false;
        }
    }

    abstract class Node
    {
        public abstract void Render(Generator generator, Scope scope, StringBuilder output);

        protected static bool IsTrue(object value)
        {
            switch (value)
            {
                case null: return false;
                case bool flag: return flag;
                case string text: return text.Length > 0;
                case IEnumerable items: return items.GetEnumerator().MoveNext();
                case IConvertible number when value.GetType().IsPrimitive: return number.ToDouble(CultureInfo.InvariantCulture) != 0;
                default: return true;
            }
        }
    }

    sealed class TextNode : Node
    {
        readonly string text;
        public TextNode(string text) { this.text = text; }
        public override void Render(Generator generator, Scope scope, StringBuilder output) => output.Append(text);
    }

    sealed class ElseNode : Node
    {
        public override void Render(Generator generator, Scope scope, StringBuilder output) { }
    }

    sealed class KeyNode : Node
    {
        readonly string key;
        readonly string format;

        public KeyNode(string key, string format)
        {
            this.key = key;
            this.format = format;
        }

        public override void Render(Generator generator, Scope scope, StringBuilder output)
        {
            var value = scope.Find(key);
            string text = value is IFormattable formattable && format != null
                ? formattable.ToString(format, CultureInfo.CurrentCulture)
                : value?.ToString() ?? string.Empty;
            output.Append(generator.Substitute(key, text));
        }
    }

    sealed class IfNode : Node
    {
        readonly string key;
        readonly List<Node> body;

        public IfNode(string key, List<Node> body)
        {
            this.key = key;
            this.body = body;
        }

        public override void Render(Generator generator, Scope scope, StringBuilder output)
        {
            bool condition = IsTrue(scope.Find(key));
            bool inElse = false;
            foreach (var node in body)
            {
                if (node is ElseNode)
                {
                    inElse = true;
                    continue;
                }
                if (condition != inElse)
                    node.Render(generator, scope, output);
            }
        }
    }

    sealed class EachNode : Node
    {
        readonly string key;
        readonly List<Node> body;

        public EachNode(string key, List<Node> body)
        {
            this.key = key;
            this.body = body;
        }

        public override void Render(Generator generator, Scope scope, StringBuilder output)
        {
            if (!(scope.Find(key) is IEnumerable items) || items is string)
                return;
            foreach (var item in items)
            {
                var inner = new Scope(item, scope);
                foreach (var node in body)
                    node.Render(generator, inner, output);
            }
        }
    }
}
