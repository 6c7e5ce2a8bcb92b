namespace Utils
{
    public static class PageQueueSymbolDictionary
    {
        /// <summary>
        /// Rounds to the given number of decimals, halves away from zero.
        /// </summary>
        public static double PublishGroup(double value, int decimals)
        {
            return System.Math.Round(value, decimals, System.MidpointRounding.AwayFromZero);
        }
    }
}
