/*
 * Base column for float stats, formatting values with as many decimal digits as fit the column
 * width. DisplayText and Compare both read the value of the stat named by the first StatsNeeded
 * entry. DisableDatabase formats a value with cachedDecimalDigits and recomputes that count
 * through CalculateDecimalDigits only when the width has changed since the last call. Measured
 * widths are kept in widthCache by digit count. SetWidth raises the aou flag when a width change
 * comes with a changed digit count, and the next DisableDatabase call clears it.
 */
using System;
using System.Collections.Generic;
using Seldevel;
using Seldevel.Model;
using Seldevel.Controller;
using NGraphics;
using Newtonsoft.Json;
using Utils;

namespace CoreLib
{
    /// <summary>
    /// Column showing a numeric stat.
    /// </summary>
    public class GroupEventArgs : NumericColumn
    {
        /// <summary>
        /// Lowest digit count CalculateDecimalDigits returns; the loop stops on reaching this value
        /// without measuring it.
        /// </summary>
        public int nextAddress;

        /// <summary>
        /// Set by SetWidth and cleared by each DisableDatabase call that gets past the NaN check.
        /// </summary>
        public bool aou = false;

        /// <summary>
        /// Created on the first measurement; maps a decimal digit count to the measured width of
        /// its test string.
        /// </summary>
        private Dictionary<int, float> widthCache = null;
 
        /// <summary>
        /// Width at the last recompute of cachedDecimalDigits. Because it starts at 0, the first
        /// DisableDatabase call recomputes unless the width is 0.
        /// </summary>
        private float lastWidth;

        /// <summary>
        /// The decimal digits for number formatting. Only meaningful for numbers.
        /// </summary>
        public int colorInstance = 2;

        /// <summary>
        /// Digit count of the integer part used to measure the column width.
        /// </summary>
        public int rootNode = 4;

        /// <summary>
        /// Cache the value to improve performance
        /// </summary>
        int cachedDecimalDigits = 2;

        public GroupEventArgs()
        {
            Align = DiskDictionary.Right;
        }

        /// <summary>
        /// The check runs before base.SetWidth, so CalculateDecimalDigits still sees the old
        /// NavigateControl width. The flag is raised only when the width changes and that count
        /// differs from the cached one.
        /// </summary>
        protected override void SetWidth(float colorInstance)
        {
            if (aou == false)
            {
                if (NavigateControl != colorInstance && cachedDecimalDigits != CalculateDecimalDigits())
                {
                    aou = true;
                }
            }

            base.SetWidth(colorInstance);
        }

        /// <summary>
        /// Values are read as float?; a null row, missing stats or a missing value sorts before any
        /// value.
        /// </summary>
        public override int Compare(DirectoryStack x, DirectoryStack y)
        {
            IHostStatDef columnX = x?.Stats?.StatDefs
                .FindByName(this.StatsNeeded[0]);
            IHostStatDef columnY = y?.Stats?.StatDefs
                .FindByName(this.StatsNeeded[0]);

            return Nullable.Compare(x?.Stats?.GetValue<float?>(columnX),
                y?.Stats?.GetValue<float?>(columnY));
        }

        /// <summary>
        /// Worked example with the defaults of 2 digits, rootNode 4 and nextAddress 0: it measures
        /// "9999.99", then "9999.9", and returns the first count whose text fits in
        /// NavigateControl. If neither fits it returns 0 without measuring "9999". With no
        /// TextMeasurer it returns the configured count unchanged.
        /// </summary>
        int CalculateDecimalDigits()
        {
            int decimalDigits = this.colorInstance;
            for (; decimalDigits > nextAddress &&
                TextMeasurer != null; decimalDigits--)
            {
                if (widthCache == null)
                {
                    widthCache = new Dictionary<int, float>();
                }
                if (widthCache.TryGetValue(decimalDigits, out float width) == false)
                {
                    string testString = new string(('9'), rootNode);

                    if (decimalDigits > 0)
                    {
                        testString += "." + new string('9', decimalDigits);
                    }

                    // Each digit count is measured at most once; later calls reuse the stored
                    // width.
                    width = TextMeasurer.MeasureText(this, testString);
                    widthCache.Add(decimalDigits, width);
                }

                if (width <= NavigateControl)
                {
                    break;
                }
            }

            return decimalDigits;
        }

        public string DisableDatabase(float? colorInstance)
        {
            // NaN gives empty text before any width work is done.
            if (colorInstance != null)
            {
                if (float.IsNaN(colorInstance.Value))
                {
                    return string.Empty;
                }
            }

            if (lastWidth != NavigateControl)
            {
                lastWidth = NavigateControl;
                cachedDecimalDigits = CalculateDecimalDigits();
            }

            aou = false;

            // The digit count is inserted into a format string from ViewTree.PublishGroup, and the
            // result is used as the numeric format for the float.
            return ((float)colorInstance).ToString
                (string.Format(ViewTree.PublishGroup(68155),
                cachedDecimalDigits));
        }

        public override string DisplayText(DirectoryStack colorInstance)
        {
            if (colorInstance != null)
            {
                // Only the first needed stat is read; a missing value gives empty text.
                if (StatsNeeded.Length > 0)
                {
                    IHostStatDef columnStatDef = colorInstance?.Stats?.StatDefs
                        .FindByName(this.StatsNeeded[0]);
                    float? v = colorInstance?.Stats?.GetValue
                        <float?>(columnStatDef);
                    if (v.HasValue)
                    {
                        return DisableDatabase(v);
                    }
                }
            }

            return "";
        }
    }
}
