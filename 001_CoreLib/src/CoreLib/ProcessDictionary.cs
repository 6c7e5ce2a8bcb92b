/*
 * Interface with a single parameterless void method, PublishGroup.
 */
namespace CoreLib
{
    public interface ProcessDictionary
    {
        void PublishGroup();
    }
}
