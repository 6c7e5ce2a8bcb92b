// Stand-in for ExposedObject's Exposed (not served by any registry): reads an object's fields and
// properties, public or not, through a dynamic view, by reflection.
using System.Dynamic;
using System.Reflection;

namespace ExposedObject
{
    public class Exposed : DynamicObject
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        private readonly object value;

        private Exposed(object value)
        {
            this.value = value;
        }

        public static dynamic From(object value)
        {
            return new Exposed(value);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            for (var type = value.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(binder.Name, Members);
                if (property != null)
                {
                    result = property.GetValue(value);
                    return true;
                }
                var field = type.GetField(binder.Name, Members);
                if (field != null)
                {
                    result = field.GetValue(value);
                    return true;
                }
            }
            result = null;
            return false;
        }
    }
}
