using Newtonsoft.Json;

namespace Utils
{
    public static class PartitionListSymbolDictionary
    {
        public static T PublishGroup<T>(this object source)
        {
            var json = JsonConvert.SerializeObject(source);
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
