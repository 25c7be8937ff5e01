/*
 * Static string helpers that pad a value to a fixed width and swap a fixed set of characters with
 * HTML entities in both directions, using the same paired tables.
 */
using System;

namespace ZenteDor.General.Core
{
    public class AsciiUtils
    {
        public static String format(String value, String fill, int positions, int dir)
        {
            int space = positions - value.Length;

            // Adds fill once for each missing position: in front when dir is 0 and behind when dir
            // is 1, while any other dir leaves value as is. For example, format("7","0",3,0) gives
            // "007", and a value already at or over positions comes back unchanged.
            for (int i = 0; i < space; i++)
                value = (dir == 0 ? fill : "") + value + (dir == 1 ? fill : "");

            return value;
        }
        public static String htmlEncode(String message)
        {
            String[] source = { "<", ">", " ", "¡", "¿", "Á", "É", "Í", "Ó", "Ú", "á", "é", "í", "ó", "ú", "Ñ", "ñ", "¦" };
            String[] target = { "&lt;", "&gt;", "&nbsp;", "&iexcl;", "&iquest;", "&Aacute;", "&Eacute;", "&Iacute;", "&Oacute;", "&Uacute;", "&aacute;", "&eacute;", "&iacute;", "&oacute;", "&uacute;", "&Ntilde;", "&ntilde;", "&brvbar;" };

            for (int i = 0; i < source.Length; i++)
            {
                message = message.Replace(source[i], target[i]);
            }
            return message;
        }

        public static String htmlDecode(String message)
        {
            // Unlike htmlEncode, which expects a non-null message, this method passes null
            // straight through as null.
            if (message == null)
                return null;
            else
            {
                String[] source = { "<", ">", " ", "¡", "¿", "Á", "É", "Í", "Ó", "Ú", "á", "é", "í", "ó", "ú", "Ñ", "ñ", "¦" };
                String[] target = { "&lt;", "&gt;", "&nbsp;", "&iexcl;", "&iquest;", "&Aacute;", "&Eacute;", "&Iacute;", "&Oacute;", "&Uacute;", "&aacute;", "&eacute;", "&iacute;", "&oacute;", "&uacute;", "&Ntilde;", "&ntilde;", "&brvbar;" };

                for (int i = 0; i < source.Length; i++)
                {
                    message = message.Replace(target[i], source[i]);
                }
                return message;
            }
        }
    }
}
