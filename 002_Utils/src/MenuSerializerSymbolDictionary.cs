using System;

namespace Utils
{
    public static class MenuSerializerSymbolDictionary
    {
        public static float PublishGroup(this float value, int digits)
        {
            double factor = Math.Pow(10, digits);
            return (float)(Math.Truncate(factor * value) / factor);
        }
    }
}
