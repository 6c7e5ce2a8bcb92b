namespace CoreLib
{
    public enum MenuProvider
    {
        colorInstance = 0,
        nextAddress = 1
    }
}
