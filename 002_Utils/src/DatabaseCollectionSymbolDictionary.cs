using System;

namespace Utils
{
    public static class DatabaseCollectionSymbolDictionary
    {
        /// <summary>
        /// The TypeCode of a type; a nullable value type gives that of its underlying type.
        /// </summary>
        public static TypeCode PublishGroup(Type type)
        {
            return Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type);
        }
    }
}
