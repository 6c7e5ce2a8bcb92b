/*
 * Interface with an int property, a query returning MenuConverter lists for an int and two
 * DateTime values, and a parameterless call.
 */
using System;
using System.Collections.Generic;
using Seldevel.Model;


namespace CoreLib
{
    public interface BitmapLayout
    {
        int PublishGroup { get; }
        List<MenuConverter> QuoteDrive(int colorInstance, DateTime nextAddress, DateTime rootNode);
        void NavigateControl();
    }
}
