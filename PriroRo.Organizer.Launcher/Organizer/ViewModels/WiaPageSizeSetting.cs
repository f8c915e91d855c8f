/*
 * Pairs a GdPicture WIA page-size value with a width, a height and a short display name, and
 * offers a fixed list of seven such settings. The constructor fills in the dimensions from the
 * enum value, and ToString builds the label from that same value. Only Value links the two.
 */
using System.Collections.Generic;
using GdPicture10;

namespace PriroRo.Organizer.ViewModels {
    public class WiaPageSizeSetting {
        public WiaPageSize Value { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// Builds a fresh list on every read, so changes to the list or its items are not kept
        /// between calls. WiaPageAutoSize is not among the choices offered here.
        /// </summary>
        public static List<WiaPageSizeSetting> Sizes {
            get {
                return new List<WiaPageSizeSetting>
                       {
                           new WiaPageSizeSetting(WiaPageSize.WiaPageA4),
                           new WiaPageSizeSetting(WiaPageSize.WiaPageUSletter),
                           new WiaPageSizeSetting(WiaPageSize.WiaPageA5),
                           new WiaPageSizeSetting(WiaPageSize.WiaPageA6),
                           new WiaPageSizeSetting(WiaPageSize.WiaPageUSlegal),
                           new WiaPageSizeSetting(WiaPageSize.WiaPageUSstatementR),
                           new WiaPageSizeSetting(WiaPageSize.WiaPageUScardStock)
                       };
            }
        }

        /// <summary>
        /// Sets Width and Height from value. For example, WiaPageA4 gives 8.27 by 11.69. Any value
        /// without a case, such as WiaPageAutoSize, leaves both at 0.
        /// </summary>
        public WiaPageSizeSetting(WiaPageSize value) {
            Value = value;
            switch (value) {
                case WiaPageSize.WiaPageA4:
                    Width = 8.27;
                    Height = 11.69;
                    break;

                case WiaPageSize.WiaPageUSletter:
                    Width = 8.5;
                    Height = 11;
                    break;

                // Width is larger than Height here, unlike every other size in this switch.
                case WiaPageSize.WiaPageUScardStock:
                    Width = 3.5;
                    Height = 2;
                    break;

                case WiaPageSize.WiaPageA5:
                    Width = 5.83;
                    Height = 8.27;
                    break;

                case WiaPageSize.WiaPageUSlegal:
                    Width = 8.5;
                    Height = 14;
                    break;

                case WiaPageSize.WiaPageUSstatementR:
                    Width = 5.5;
                    Height = 8.5;
                    break;

                case WiaPageSize.WiaPageA6:
                    Width = 4.13;
                    Height = 5.83;
                    break;
            }
        }

        /// <summary>
        /// Marks these labels as fixed text that is not meant for localization.
        /// </summary>
        [System.ComponentModel.Localizable(false)]
        public override string ToString() {
            // The label depends on Value alone, so changing Width or Height afterwards does not
            // change the text. Values without a case fall back to the enum member name.
            switch (Value) {
                case WiaPageSize.WiaPageA4: return "A4";
                case WiaPageSize.WiaPageA5: return "A5";
                case WiaPageSize.WiaPageA6: return "A6";
                case WiaPageSize.WiaPageAutoSize: return "Auto";
                case WiaPageSize.WiaPageUSlegal: return "Legal";
                case WiaPageSize.WiaPageUSletter: return "Letter";
                case WiaPageSize.WiaPageUScardStock: return "Card Sock";
                case WiaPageSize.WiaPageUSstatementR: return "Statement R";
                default: return Value.ToString();
            }
        }
    }
}
