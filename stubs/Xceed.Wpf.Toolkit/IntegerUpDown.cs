// Stand-in for Extended.Wpf.Toolkit's IntegerUpDown, which no registry here serves: a text box
// that holds a whole number, with the members the program uses (Value and Minimum).
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public int Minimum { get; set; }

        /// <summary>
        /// Null when the text is not a whole number; a number under Minimum reads as Minimum.
        /// </summary>
        public int? Value
        {
            get
            {
                int value;
                return int.TryParse(Text, out value) ? Math.Max(value, Minimum) : (int?)null;
            }
            set
            {
                Text = value.HasValue ? value.Value.ToString() : string.Empty;
            }
        }
    }
}
