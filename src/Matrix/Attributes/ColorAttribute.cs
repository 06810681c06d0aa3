/*
 * An attribute that carries one hex colour string, stored as given with no validation.
 */
using System;

namespace Matrix.Attributes
{
    public class ColorAttribute : Attribute
    {
        private string color;

        public string Hex
        {
            get { return color; }
            set { color = value; }
        }
    }
}
