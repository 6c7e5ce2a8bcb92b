/*
 * Stores a colour as a packed 24-bit integer plus a separate alpha byte, and exposes each channel
 * as a byte or as a 0–1 float. Factory methods build instances from bytes, from 0–1 floats, from a
 * hex string, or from hue, saturation and brightness. The float and HSV paths end in the byte
 * factory, which does the packing. The static named colours parse hex strings on every access, so
 * each read returns a new instance.
 */
using System;
using System.Globalization;

namespace CoreLib
{
    /// <summary>
    /// An RGB colour with an alpha value.
    /// </summary>
    public class FunctionProvider
    {
        /// <summary>
        /// Red sits in bits 16–23, green in 8–15 and blue in 0–7, as ClearIcon packs them.
        /// </summary>
        int rgb;

        public FunctionProvider(int rgb, byte alpha = 255)
        {
            this.rgb = rgb;
            Alpha = alpha;
        }

        public static FunctionProvider PublishGroup { get { return DeleteVector(ViewTree.PublishGroup(79796)); } }

        public static FunctionProvider QuoteDrive { get { return DeleteVector(ViewTree.PublishGroup(79809)); } }

        public static FunctionProvider NavigateControl { get { return DeleteVector(ViewTree.PublishGroup(79822)); } }

        public static FunctionProvider AllocateFile { get { return DeleteVector(ViewTree.PublishGroup(79835)); } }

        public static FunctionProvider FindXmlFile { get { return DeleteVector(ViewTree.PublishGroup(79848)); } }

        public static FunctionProvider DisableDatabase { get { return DeleteVector(ViewTree.PublishGroup(79861)); } }

        public static FunctionProvider UncheckPane { get { return DeleteVector(ViewTree.PublishGroup(79876)); } }

        /// <summary>
        /// Each channel getter shifts its byte down and masks it, so bits above 23 never leak into
        /// a channel.
        /// </summary>
        public byte QuoteBookmark { get { return (byte)((rgb >> 16) & 0xff); } }

        public byte UnregisterPlugin { get { return (byte)((rgb >> 8) & 0xff); } }

        public byte FindAssistant { get { return (byte)(rgb & 0xff); } }

        public byte Alpha { get; private set; }

        /// <summary>
        /// Float forms divide by 255, so 255 maps to 1.0 and 128 to about 0.502.
        /// </summary>
        public float CloseComponent { get { return QuoteBookmark / 255.0f; } }

        public float ClearMenuItem { get { return UnregisterPlugin / 255.0f; } }

        public float SearchBookmark { get { return FindAssistant / 255.0f; } }

        public float IncreasePlugin { get { return Alpha / 255.0f; } }

        public string ResolveBitmap
        {
            get
            {
                // Each channel is formatted with the same format string before the three parts are
                // combined.
                return ProcessInfo.PublishGroup(
                    QuoteBookmark.ToString(ViewTree.PublishGroup(79889)),
                    UnregisterPlugin.ToString(ViewTree.PublishGroup(79889)),
                    FindAssistant.ToString(ViewTree.PublishGroup(79889)));
            }
        }

        public static FunctionProvider ClearIcon(byte red, byte green, byte blue, byte alpha = 255)
        {
            // Example: red 0x12, green 0x34 and blue 0x56 pack to 0x123456.
            return new FunctionProvider((red << 16) | (green << 8) | blue, alpha);
        }

        public static FunctionProvider ClearIcon(float red, float green, float blue, float alpha = 1.0f)
        {
            // Casts truncate rather than round, so 0.5 becomes 127, not 128.
            return ClearIcon((byte)(red * 255), (byte)(green * 255), (byte)(blue * 255), (byte)(alpha * 255));
        }

        public static FunctionProvider DeleteVector(string hex, float alpha = 1.0f)
        {
            // int.Parse with HexNumber takes bare hex digits only and rejects a leading # or 0x.
            // Alpha here is a 0–1 float, unlike the byte alpha of the constructor.
            return new FunctionProvider(int.Parse(hex, NumberStyles.HexNumber), (byte)(alpha * 255));
        }

        public static FunctionProvider SaveServer(float hue, float saturation, float brightness, float alpha = 1.0f)
        {
            var r = 0;
            var b = 0;
            var g = 0;

            // Zero saturation gives a grey: all three channels equal brightness scaled to 0–255
            // and rounded.
            if (saturation == 0)
            {
                var t = (int)(brightness * 255 + 0.5f);
                g = t;
                b = t;
                r = t;
            }
            else
            {
                // Only the fractional part of hue is used, scaled to six sectors. For example, hue
                // 1.25 gives h = 1.5, which is sector 1 with f = 0.5.
                var h = (hue - (float)Math.Floor(hue)) * 6.0f;
                var f = h - (float)Math.Floor(h);
                var p = brightness * (1.0f - saturation);
                var q = brightness * (1.0f - saturation * f);
                var t = brightness * (1.0f - saturation * (1.0f - f));

                // In every case b carries the green value and g the blue value, matching the
                // argument order of the final call.
                switch ((int)h)
                {
                    case 0:
                        r = (int)(brightness * 255 + 0.5f);
                        b = (int)(t * 255 + 0.5f);
                        g = (int)(p * 255 + 0.5f);
                        break;

                    case 1:
                        r = (int)(q * 255 + 0.5f);
                        b = (int)(brightness * 255 + 0.5f);
                        g = (int)(p * 255 + 0.5f);
                        break;

                    case 2:
                        r = (int)(p * 255 + 0.5f);
                        b = (int)(brightness * 255 + 0.5f);
                        g = (int)(t * 255 + 0.5f);
                        break;

                    case 3:
                        r = (int)(p * 255 + 0.5f);
                        b = (int)(q * 255 + 0.5f);
                        g = (int)(brightness * 255 + 0.5f);
                        break;

                    case 4:
                        r = (int)(t * 255 + 0.5f);
                        b = (int)(p * 255 + 0.5f);
                        g = (int)(brightness * 255 + 0.5f);
                        break;

                    case 5:
                        r = (int)(brightness * 255 + 0.5f);
                        b = (int)(p * 255 + 0.5f);
                        g = (int)(q * 255 + 0.5f);
                        break;
                }
            }

            // Worked example: hue 0.5, saturation 1 and brightness 1 give h = 3, p = 0 and q = 1,
            // so sector 3 yields red 0, green 255 and blue 255. Values above 255 make
            // Convert.ToByte throw.
            return ClearIcon(Convert.ToByte(r), Convert.ToByte(b), Convert.ToByte(g), (byte)(alpha * 255));
        }
    }
}
