/*
 * Declares nested enums that give fixed integer codes to image composition, content type, original
 * media size, resolution, duplex mode, file format, transfer protocol and searchable-PDF language;
 * code outside the class refers to them through the class name, as in
 * DefinitionsValues.resolution.R_300x300.
 */
namespace SelmeTec
{
    public class DefinitionsValues
    {
        public enum imageComposition
        {
            /// <summary>
            /// Numbering starts at 1, so default(imageComposition) is 0, which matches no named
            /// member.
            /// </summary>
            eBW1BIT = 1,
            eGRAY8BIT = 2,
            eRGB24BIT = 3,
            eYCC24BIT = 4
        }

        public enum contentType
        {
            eTEXT_MODE = 0,
            eMIXED_MODE = 1,
            ePHOTO_MODE = 2,
            ePHOTO_CONTONE_MODE = 3
        }
        public enum originalMediaSize
        {
            /// <summary>
            /// Codes run from 0 to 27 with no gaps, in declaration order.
            /// </summary>
            eSCAN_LETTER = 0,
            eSCAN_EXECUTIVE = 1,
            eSCAN_LEGAL = 2,
            eSCAN_A3 = 3,
            eSCAN_A4 = 4,
            eSCAN_A5 = 5,
            eSCAN_B4 = 6,
            eSCAN_B5 = 7,
            eSCAN_TABLOID = 8,
            eSCAN_FOLIO = 9,
            eSCAN_STATEMENT = 10,
            eSCAN_PHOTO3x5 = 11,
            eSCAN_PHOTO4x6 = 12,
            eSCAN_BUSINESSCARD = 13,
            eSCAN_AUTO_SIZE = 14,
            eSCAN_MIXED_SIZE = 15,
            eSCAN_BOOK_ORIG = 16,
            eSCAN_OFICIO = 17,
            eSCAN_UNIVERSAL = 18,
            eSCAN_CUSTOM = 19,
            eSCAN_CUSTOM_1 = 20,
            eSCAN_CUSTOM_2 = 21,
            eSCAN_CUSTOM_3 = 22,
            eSCAN_CUSTOM_4 = 23,
            eSCAN_CUSTOM_5 = 24,
            eSCAN_CUSTOM_6 = 25,
            eSCAN_A6 = 26,
            eSCAN_ID_CARD = 27
        }
        public enum resolution
        {
            /// <summary>
            /// Each value equals the number in its name, so (int)R_300x300 is 300; 0, the default,
            /// matches no member.
            /// </summary>
            R_75x75 = 75,
            R_150x150 = 150,
            R_200x200 = 200,
            R_300x300 = 300,
            R_400x400 = 400,
            R_600x600 = 600
        }
        public enum duplex
        {
            eSIMPLEX = 0,
            eDUPLEX_SHORT_EDGE = 1,
            eDUPLEX_LONG_EDGE = 2
        }
        public enum fileFormat
        {
            e_TIFF = 0,
            e_JPEG = 1,
            e_PDF = 2
        }
        public enum protocol
        {
            FTP =0,
            FILESERVER =1,
            SMB=2
        }

        public enum PDFSearchableLanguage
        {
            English =0,
            Spanish =1,
            Portuguese =2,
            Italian =3,
            Japanese =4,
            Korean =5,
            Chinesse_simple =6,
            Chinesse_Traditional =7,
            German =8
        }
        /// <summary>
        /// The constructor does nothing, and none of the enums need an instance.
        /// </summary>
        public DefinitionsValues()
        {

        }
    }
}
