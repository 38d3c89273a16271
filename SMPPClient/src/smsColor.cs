/*
 * Attribute holding a colour parsed from a colour name such as "Gray". An empty or null name
 * yields ControlText.
 */
using System;
using System.Drawing;

namespace SMPPClient
{
    public class smsColor : Attribute
    {
        public Color Color;
        public smsColor(string colorName)
        {
            // ColorTranslator.FromHtml accepts named colours as well as "#RRGGBB" strings.
            Color = string.IsNullOrEmpty( colorName)?
                System.Drawing.SystemColors.ControlText: 
                ColorTranslator.FromHtml(colorName);
        }// constructor
    } // class smsColor
}
