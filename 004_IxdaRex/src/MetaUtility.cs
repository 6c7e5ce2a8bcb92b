/*
 * A two-way Close contract, where one overload carries a bool result, and a callback over
 * AspectQueue.
 */
namespace IxdaRex
{
    public interface IClosable
    {
        void Close();
        void Close(bool result);
    }

    public delegate void WindowCallback(AspectQueue window);
}
