namespace Imaging.Tiff
{
    /// <summary>
    /// Numeric codes for image-file tags, field types and compression settings, kept as constants
    /// so the reader compares raw values without enums.
    /// </summary>
    class IfdEntry
    {
      /// <summary>
      /// Declared as int, while Code12Short below holds the same value as a short, so each
      /// comparison can use the width of the value it is checked against.
      /// </summary>
      internal const int Code12 = 12;
      internal const short Code254 = (short)254;
      internal const short Code255 = (short)255;
      internal const short Code256 = (short)256;
      internal const short Code257 = (short)257;
      internal const short Code258 = (short)258;
      internal const short Code259 = (short)259;
      internal const short Code262 = (short)262;
      internal const short Code263 = (short)263;
      internal const short Code264 = (short)264;
      internal const short Code265 = (short)265;
      internal const short Code266 = (short)266;
      internal const short Code269 = (short)269;
      internal const short Code270 = (short)270;
      internal const short Code271 = (short)271;
      internal const short Code272 = (short)272;
      internal const short Code273 = (short)273;
      internal const short Code274 = (short)274;
      internal const short Code277 = (short)277;
      internal const short Code278 = (short)278;
      internal const short Code279 = (short)279;
      internal const short Code280 = (short)280;
      internal const short Code281 = (short)281;
      internal const short Code282 = (short)282;
      internal const short Code283 = (short)283;
      internal const short Code284 = (short)284;
      internal const short Code285 = (short)285;
      internal const short Code286 = (short)286;
      internal const short Code287 = (short)287;
      internal const short Code288 = (short)288;
      internal const short Code289 = (short)289;
      internal const short Code290 = (short)290;
      internal const short Code291 = (short)291;
      internal const short Code292 = (short)292;
      internal const short Code293 = (short)293;
      internal const short Code296 = (short)296;
      internal const short Code297 = (short)297;
      internal const short Code301 = (short)301;
      internal const short Code305 = (short)305;
      internal const short Code306 = (short)306;
      internal const short Code315 = (short)315;
      internal const short Code316 = (short)316;
      internal const short Code317 = (short)317;
      internal const short Code318 = (short)318;
      internal const short Code319 = (short)319;
      internal const short Code320 = (short)320;
      internal const short Code321 = (short)321;
      internal const short Code322 = (short)322;
      internal const short Code323 = (short)323;
      internal const short Code324 = (short)324;
      internal const short Code325 = (short)325;
      internal const short Code332 = (short)332;
      /// <summary>
      /// The tag codes climb from 254 to 532 with gaps. These values fit easily in a short.
      /// </summary>
      internal const short Code512 = (short)512;
      internal const short Code513 = (short)513;
      internal const short Code514 = (short)514;
      internal const short Code515 = (short)515;
      internal const short Code517 = (short)517;
      internal const short Code518 = (short)518;
      internal const short Code519 = (short)519;
      internal const short Code520 = (short)520;
      internal const short Code521 = (short)521;
      internal const short Code529 = (short)529;
      internal const short Code530 = (short)530;
      internal const short Code531 = (short)531;
      internal const short Code532 = (short)532;
      /// <summary>
      /// The codes from here down restart at small numbers. Code1, Code1Second, Code1Third and the
      /// others reuse the same values under separate names, so pick by group name and not by value.
      /// </summary>
      internal const short Code1 = (short)1;
      internal const short Code2 = (short)2;
      internal const short Code3 = (short)3;
      internal const short Code4 = (short)4;
      internal const short Code5 = (short)5;
      internal const short Code6 = (short)6;
      internal const short Code7 = (short)7;
      internal const short Code8 = (short)8;
      internal const short Code9 = (short)9;
      internal const short Code10 = (short)10;
      internal const short Code11 = (short)11;
      internal const short Code12Short = (short)12;
      internal const short Code1Second = (short)1;
      internal const short Code2Second = (short)2;
      internal const short Code3Second = (short)3;
      internal const short Code4Second = (short)4;
      internal const short Code5Second = (short)5;
      internal const short Code6Second = (short)6;
      internal const short Code45 = (short)45;
      /// <summary>
      /// Kept as int because 32773 is larger than the short maximum of 32767, so a (short) cast
      /// would wrap it to a negative number.
      /// </summary>
      internal const int Code32773 = 32773;
      internal const int Code0 = 0;
      internal const int Code1Int = 1;
      internal const int Code2Int = 2;
      internal const int Code3Int = 3;
      internal const int Code4Int = 4;
      internal const int Code5Int = 5;
      internal const int Code6Int = 6;
      internal const int Code8Int = 8;
      internal const short Code1Third = (short)1;
      internal const short Code2Third = (short)2;
      internal const short Code1Fourth = (short)1;
      internal const short Code2Fourth = (short)2;
      internal const short Code1Fifth = (short)1;
      internal const short Code2Fifth = (short)2;
      /// <summary>
      /// These instance fields are not set by the constructor, so they start at zero. ValueOffset
      /// and Count stay 0 until a caller assigns them.
      /// </summary>
      internal short Tag;
      internal short FieldType;
      internal int Count;
      internal int ValueOffset;

      internal IfdEntry()
      {
      }
    }        
}
