/*
 * Models the binary layout of ICC colour profiles as plain classes, enums and UInt32 constants,
 * all nested in one holder class. The header and tag table in icProfile locate each tag body by
 * offset and size. Each body starts with an icTagBase, whose type signature tells which …Type
 * class fits, and that class pairs the base with a fixed-layout body. Array fields carry no length
 * of their own, so counts come from sibling count fields or from the tag size. Flag constants are
 * bit values to be masked against the header, screening and data flag fields, and the enums give
 * the four-byte codes stored in signature fields.
 */
using System;

namespace WelviMex.Basic.Icc
{
    public class IccFormat
    {
        #region CMM Aliases
        public static UInt32 icMagicWelviMex = 0x45444C53;
        #endregion CMM Aliases

        #region Format Versions
        /// <summary>
        /// Per the format every multi-byte field is stored big-endian, so a value read
        /// little-endian must be byte-swapped before it is compared with these constants: the bytes
        /// 61 63 73 70 read little-endian give 0x70736361, not 0x61637370.
        /// </summary>
        public static UInt32 icMagicNumber = 0x61637370;   // 'acsp'
        /// <summary>
        /// The top byte holds the major version and the next byte packs the minor and bug-fix
        /// digits into its two nibbles, so 0x02100000 is major 2, minor 1, fix 0. Masking
        /// header.version with 0xFF000000 and comparing it with icVersionNumberV4 checks the major
        /// version alone.
        /// </summary>
        public static UInt32 icVersionNumber = 0x02100000;   // 2.1.0, BCD
        public static UInt32 icVersionNumberV4 = 0x04000000;   // 4.0.0, BCD
        #endregion Format Versions

        #region Printer options
        /// <summary>
        /// These are static fields, not const, so they cannot serve as switch case labels; test
        /// them with if and a mask. Per the format these two bits belong to
        /// icScreening.screeningFlag.
        /// </summary>
        public static UInt32 icPrtrDefaultScreensFalse = 0x00000000;  // Bit Zero if false
        public static UInt32 icPrtrDefaultScreensTrue = 0x00000001;  // Bit Zero if true

        /// <summary>
        /// Because icLinesPerCm is zero, centimetres are signalled by bit 0x2 being clear. Test
        /// (flag &amp; icLinesPerInch) != 0, since a mask with zero matches every flag value.
        /// </summary>
        public static UInt32 icLinesPerInch = 0x00000002;  // Bits 1 & 2
        public static UInt32 icLinesPerCm = 0x00000000;

        /// <summary>
        /// Media bits for the 64-bit header attributes field. Each pair shares one bit and its zero
        /// member means that bit is clear, so attributes 0x3 read as transparency (bit 0) and matte
        /// (bit 1).
        /// </summary>
        public static UInt32 icReflective = 0x00000000;  // Bit 0 if reflective
        public static UInt32 icTransparency = 0x00000001;  // Bit 0 if transparency

        public static UInt32 icGlossy = 0x00000000;  // Bit 1 if glossy
        public static UInt32 icMatte = 0x00000002;  // Bit 1 if matte

        /// <summary>
        /// Bits for the header flags field: 0x3 means the profile is embedded and may only be used
        /// with its embedded colour data.
        /// </summary>
        public static UInt32 icEmbeddedProfileFalse = 0x00000000;  // Bit Zero if not embedded
        public static UInt32 icEmbeddedProfileTrue = 0x00000001;  // Bit Zero if embedded

        public static UInt32 icUseAnywhere = 0x00000000;  // Bit One is set if profile cannot be used independently of embedded color data
        public static UInt32 icUseWithEmbeddedDataOnly = 0x00000002;
        #endregion  Printer options

        #region ICC Profile Format

        #region Partial Embedded detection flags;
        /// <summary>
        /// Values for icData.dataFlag: 0 marks the bytes as ASCII text, 1 as binary.
        /// </summary>
        public static UInt32 icAsciiData = 0x00000000;
        public static UInt32 icBinaryData = 0x00000001;
        #endregion Partial Embedded detection flags;

        #region Constants
        public static UInt32 icAny = 0x00000001;  // any count can be used
        #endregion  Constants

        #region Primitives
        /// <summary>
        /// icInt8Array     
        /// </summary>
        [Serializable]
        public class icInt8Array
        {
            /// <summary>
            /// Like each array primitive below, this class stores only the values, not their count;
            /// the length comes from the enclosing tag size or a sibling count field.
            /// </summary>
            public SByte[] data;
        }

        /// <summary>
        /// icUInt8Array   
        /// </summary>
        [Serializable]
        public class icUInt8Array
        {
            public Byte[] data;
        }

        /// <summary>
        /// icUInt16Array  
        /// </summary>
        [Serializable]
        public class icUInt16Array
        {
            public UInt16[] data;
        }

        /// <summary>
        /// icInt16Array    
        /// </summary>
        [Serializable]
        public class icInt16Array
        {
            public Int16[] data;
        }

        /// <summary>
        /// icUInt32Array    
        /// </summary>
        [Serializable]
        public class icUInt32Array
        {
            public UInt32[] data;
        }

        /// <summary>
        /// icInt32Array    
        /// </summary>
        [Serializable]
        public class icInt32Array
        {
            public Int32[] data;
        }

        /// <summary>
        /// icUInt64Array    
        /// </summary>
        [Serializable]
        public class icUInt64Array
        {
            public UInt64[] data;
        }

        /// <summary>
        /// icInt64Array    
        /// </summary>
        [Serializable]
        public class icInt64Array
        {
            public Int64[] data;
        }

        /// <summary>
        /// icU16Fixed16Array 
        /// </summary>
        [Serializable]
        public class icU16Fixed16Array
        {
            /// <summary>
            /// Unsigned 16.16 fixed point: the high 16 bits hold the integer part and the low 16
            /// bits the fraction, so 1.0 is 0x00010000 and 1.5 is 0x00018000.
            /// </summary>
            public UInt32[] data;
        }

        /// <summary>
        /// icS15Fixed16Array 
        /// </summary>
        [Serializable]
        public class icS15Fixed16Array
        {
            /// <summary>
            /// Signed 15.16 fixed point in two's complement, where the real value is raw / 65536.0:
            /// 0.5 is 32768 and -1.0 is -65536 (0xFFFF0000).
            /// </summary>
            public Int32[] data;
        }

        /// <summary>
        /// icDateTimeNumber 
        /// </summary>
        [Serializable]
        public class icDateTimeNumber
        {
            /// <summary>
            /// Six 16-bit fields, twelve bytes in this order; the header's date uses the same
            /// layout.
            /// </summary>
            public UInt16 year;
            public UInt16 month;
            public UInt16 day;
            public UInt16 hours;
            public UInt16 minutes;
            public UInt16 seconds;
        }

        /// <summary>
        /// icXYZNumber 
        /// </summary>
        [Serializable]
        public class icXYZNumber
        {
            /// <summary>
            /// Each component is s15Fixed16, so an X of 0.9642 is stored as round(0.9642 * 65536) =
            /// 63190.
            /// </summary>
            public Int32 X;
            public Int32 Y;
            public Int32 Z;
        }

        /// <summary>
        /// icXYZArray 
        /// </summary>
        [Serializable]
        public class icXYZArray
        {
            public icXYZNumber[] data;
        }
        #endregion  Primitives

        #region Curve Types and Structures

        /// <summary>
        /// icCurve 
        /// </summary>
        [Serializable]
        public class icCurve
        {
            /// <summary>
            /// count decides how data is read per the format. 0 means an identity curve. 1 means
            /// data[0] is a single gamma in 8.8 fixed point, so 2.2 is stored as 563. A larger
            /// count gives that many evenly spaced samples.
            /// </summary>
            public UInt32 count;
            public UInt16[] data;
        }

        /// <summary>
        /// icParametricCurve 
        /// </summary>
        [Serializable]
        public class icParametricCurve
        {
            /// <summary>
            /// This short form holds only gamma, so it fits function type 0. Its body is 8 bytes: 2
            /// for funcType, 2 of pad, 4 for gamma.
            /// </summary>
            public UInt16 funcType;
            public UInt16 pad;
            public Int32 gamma; //type 0
        }

        /// <summary>
        /// icParametricCurveFull 
        /// </summary>
        [Serializable]
        public class icParametricCurveFull
        {
            /// <summary>
            /// Every parameter field exists whatever funcType says, so only funcType tells which of
            /// them carry meaning; each is s15Fixed16, like gamma.
            /// </summary>
            public UInt16 funcType;
            public UInt16 pad;
            public Int32 gamma; //type 0
            public Int32 a; //type 1, 2
            public Int32 b; //type 1, 2
            public Int32 c; //type 1, 2
            public Int32 d; //type 2
            public Int32 e; //type 3,4
            public Int32 f; //type 3,4
        }

        #endregion  Curve Types and Structures

        #region Data

        [Serializable]
        public class icData
        {
            /// <summary>
            /// Holds icAsciiData or icBinaryData; data is the raw payload, and its length comes
            /// from the tag size.
            /// </summary>
            public UInt32 dataFlag;
            public SByte[] data;
        }

        #endregion Data

        #region lut8Type and lut16Type

        /// <summary>
        /// icLut16 
        /// </summary>
        [Serializable]
        public class icLut16
        {
            /// <summary>
            /// The lookup grid has clutPoints points along each of inputChan axes and outputChan
            /// values at each point: 17 points, 3 inputs and 4 outputs give 17^3 * 4 = 19652
            /// entries.
            /// </summary>
            public Byte inputChan;
            public Byte outputChan;
            public Byte clutPoints;
            public SByte pad;
            /// <summary>
            /// A 3x3 s15Fixed16 matrix stored row by row (e00 e01 e02, then e10 …). The identity
            /// has 65536 in e00, e11 and e22 and zero elsewhere. Per the format it applies only
            /// when the input space is XYZ.
            /// </summary>
            public Int32 e00;
            public Int32 e01;
            public Int32 e02;
            public Int32 e10;
            public Int32 e11;
            public Int32 e12;
            public Int32 e20;
            public Int32 e21;
            public Int32 e22;
            /// <summary>
            /// These count the entries in each input and output curve. Like the grid, the curves
            /// follow this header in the tag rather than being fields here: 3 input channels of 256
            /// entries are 768 UInt16 values.
            /// </summary>
            public UInt16 inputEnt;
            public UInt16 outputEnt;
        }

        /// <summary>
        /// icLut8 
        /// </summary>
        [Serializable]
        public class icLut8
        {
            /// <summary>
            /// There are no entry counts here because in the 8-bit form every curve has exactly 256
            /// one-byte entries.
            /// </summary>
            public Byte inputChan;
            public Byte outputChan;
            public Byte clutPoints;
            public SByte pad;
            public Int32 e00;
            public Int32 e01;
            public Int32 e02;
            public Int32 e10;
            public Int32 e11;
            public Int32 e12;
            public Int32 e20;
            public Int32 e21;
            public Int32 e22;
        }

        #endregion lut8Type and lut16Type

        #region lutAtoBType and lutBtoAType

        /// <summary>
        /// icCLutStruct 
        /// </summary>
        [Serializable]
        public class icCLutStruct
        {
            /// <summary>
            /// One grid size per input channel; the stored CLUT has room for sixteen channels.
            /// </summary>
            [ArraySize(16)]
            public Byte[] gridPoints;
            /// <summary>
            /// The grid takes the product of gridPoints over the input channels, times outputChan,
            /// times prec bytes: grids of 9, 9 and 9 with 3 outputs at prec 2 take 729 * 3 * 2 =
            /// 4374 bytes.
            /// </summary>
            public Byte prec;    //1 - 8bit, 2 - 16bit
            /// <summary>
            /// The three pad bytes bring this header to 20 bytes, so the grid data that follows
            /// starts on a 4-byte boundary.
            /// </summary>
            public Byte pad1;
            public Byte pad2;
            public Byte pad3;
        }

        /// <summary>
        /// icLutAtoB 
        /// </summary>
        [Serializable]
        public class icLutAtoB
        {
            public Byte inputChan;
            public Byte outputChan;
            public Byte pad1;
            public Byte pad2;
            /// <summary>
            /// Each offset counts from the start of the tag, its tagBase, and zero means that
            /// element is absent. The 24-byte body plus the 8-byte base puts the earliest element
            /// at offset 32. Data flows through the A curves, the grid, the M curves, the matrix
            /// and then the B curves.
            /// </summary>
            public UInt32 offsetB;
            public UInt32 offsetMat;
            public UInt32 offsetM;
            public UInt32 offsetC;
            public UInt32 offsetA;
        }

        /// <summary>
        /// icLutBtoA 
        /// </summary>
        [Serializable]
        public class icLutBtoA
        {
            public Byte inputChan;
            public Byte outputChan;
            public Byte pad1;
            public Byte pad2;
            /// <summary>
            /// Same 32-byte layout as icLutAtoB, but data flows the other way: B curves, matrix, M
            /// curves, grid, then A curves.
            /// </summary>
            public UInt32 offsetB;
            public UInt32 offsetMat;
            public UInt32 offsetM;
            public UInt32 offsetC;
            public UInt32 offsetA;
        }

        #endregion Lut8AtoB and Lut16AtoB, Lut8BtoA and Lut16BtoA

        #region Measurement Types

        public enum icStandardObserver : uint
        {
            icStdObsUnknown = 0x00000000,
            icStdObs1931TwoDegrees = 0x00000001,
            icStdObs1964TenDegrees = 0x00000002,
            /// <summary>
            /// The uint backing type lets this all-ones value fit; with the default int backing,
            /// 0xFFFFFFFF would not compile. Every enum in this class ends with such a member.
            /// </summary>
            icMaxStdObs = 0xFFFFFFFF
        }

        public enum icMeasurementGeometry : uint
        {
            icGeometryUnknown = 0x00000000,
            icGeometry045or450 = 0x00000001,
            icGeometry0dord0 = 0x00000002,
            icMaxGeometry = 0xFFFFFFFF
        }

        public enum icMeasurementFlare : uint
        {
            icFlare0 = 0x00000000,
            icFlare100 = 0x00000001,
            icMaxFlare = 0xFFFFFFFF
        }

        /// <summary>
        /// Codes stored in icMeasurement.illuminant and icViewingCondition.stdIluminant; 0 means
        /// unknown.
        /// </summary>
        public enum icIlluminant : uint
        {
            icIlluminantUnknown = 0x00000000,
            icIlluminantD50 = 0x00000001,
            icIlluminantD65 = 0x00000002,
            icIlluminantD93 = 0x00000003,
            icIlluminantF2 = 0x00000004,
            icIlluminantD55 = 0x00000005,
            icIlluminantA = 0x00000006,
            icIlluminantEquiPowerE = 0x00000007,
            icIlluminantF8 = 0x00000008,
            icMaxEnumIluminant = 0xFFFFFFFF
        }

        /// <summary>
        /// icMeasurement 
        /// </summary>
        [Serializable]
        public class icMeasurement
        {
            /// <summary>
            /// Per the format the body is 28 bytes: 4 for the observer, 12 for the backing XYZ,
            /// then 4 each for geometry, flare and illuminant.
            /// </summary>
            public icStandardObserver stdObserver;
            public icXYZNumber backing;
            public icMeasurementGeometry geometry;
            public icMeasurementFlare flare;
            public icIlluminant illuminant;
        }

        #endregion Measurement Types;

        #region NamedColor2

        /// <summary>
        /// icNamedColor2 
        /// </summary>
        [Serializable]
        public class icNamedColor2
        {
            public UInt32 vendorFlag;
            public UInt32 count;
            public UInt32 nDeviceCoords;
            /// <summary>
            /// Fixed 32-byte, null-terminated strings set before and after every root name to form
            /// the full colour name.
            /// </summary>
            [ArraySize(32)]
            public SByte[] prefix;
            [ArraySize(32)]
            public SByte[] suffix;
            /// <summary>
            /// Raw entries, each made of a 32-byte root name, three UInt16 PCS values and
            /// nDeviceCoords UInt16 device values. With 4 device coordinates an entry is 32 + 6 + 8
            /// = 46 bytes, so 10 colours (count 10) take 460 bytes.
            /// </summary>
            public SByte[] data;
        }
        #endregion NamedColor2

        #region ProfileSequenceDesc

        /// <summary>
        /// icDescStruct 
        /// </summary>
        [Serializable]
        public class icDescStruct
        {
            /// <summary>
            /// Manufacturer and model signatures as in the header. data holds descriptions of
            /// varying length, so the next entry's start is known only after they are parsed.
            /// </summary>
            public UInt32 deviceMfg;
            public UInt32 deviceModel;
            public UInt64 attributes;
            public icTechnologySignature technology;
            public SByte[] data;
        };

        /// <summary>
        /// icProfileSequenceDesc 
        /// </summary>
        [Serializable]
        public class icProfileSequenceDesc
        {
            /// <summary>
            /// Number of description entries packed in data; they stay raw bytes because each
            /// entry's length depends on its text.
            /// </summary>
            [RememberSize]
            public UInt32 count;
            public Byte[] data;
        }

        #endregion ProfileSequenceDesc

        #region TextDescription

        /// <summary>
        /// icTextDescription 
        /// </summary>
        [Serializable]
        public class icTextDescription
        {
            /// <summary>
            /// Under the null-terminator rule, the text "sRGB" takes five bytes and count 5.
            /// </summary>
            [RememberSize]
            public UInt32 count;
            public Byte[] desc;          //The value of the count field includes the null terminator.
            public UInt32 ucLangCode;
            [RememberSize]
            [IgnoreWhenReading]
            public UInt32 ucCount;
            /// <summary>
            /// ucDesc starts as an empty array and scDesc as 67 zero bytes, so a new object already
            /// has empty Unicode and ScriptCode parts of the right shape.
            /// </summary>
            [IgnoreWhenReading]
            public Int16[] ucDesc = new Int16[0];
            [IgnoreWhenReading]
            public UInt16 scCode;
            /// <summary>
            /// Number of bytes of the 67-byte scDesc that are in use, from 0 to 67.
            /// </summary>
            [IgnoreWhenReading]
            public Byte scCount;
            [IgnoreWhenReading]
            [ArraySize(67)]
            public Byte[] scDesc = new Byte[67];
        };
        #endregion TextDescription

        #region Screening

        /// <summary>
        /// icScreeningData 
        /// </summary>
        [Serializable]
        public class icScreeningData
        {
            /// <summary>
            /// Per the format frequency and angle are s15Fixed16, so each channel entry is 12 bytes
            /// including its spot shape code.
            /// </summary>
            public Int32 frequency;
            public Int32 angle;
            public icSpotShape spotShape;
        }

        public enum icSpotShape : uint
        {
            icSpotShapeUnknown = 0x00000000,
            icSpotShapePrinterDefault = 0x00000001,
            icSpotShapeRound = 0x00000002,
            icSpotShapeDiamond = 0x00000003,
            icSpotShapeEllipse = 0x00000004,
            icSpotShapeLine = 0x00000005,
            icSpotShapeSquare = 0x00000006,
            icSpotShapeCross = 0x00000007,

            icMaxEnumSpot = 0xFFFFFFFF
        }

        /// <summary>
        /// icScreening 
        /// </summary>
        [Serializable]
        public class icScreening
        {
            /// <summary>
            /// Masked with the printer option constants: 0x1 selects default screens and 0x2 lines
            /// per inch.
            /// </summary>
            public UInt32 screeningFlag;
            [RememberSize]
            public UInt32 channels;           // 12 + 12 * channels
            public icScreeningData[] data;
        }

        #endregion Screening

        #region Text

        /// <summary>
        /// icText 
        /// </summary>
        [Serializable]
        public class icText
        {
            public SByte[] data;
        }
        #endregion Text;

        #region UcrBg

        /// <summary>
        /// icUcrBgCurve 
        /// </summary>
        [Serializable]
        public class icUcrBgCurve
        {
            [RememberSize]
            public UInt32 count;            // count = 13 + 2 * (ucrCurveCount + bgCurveCount)
            public UInt16[] curve;
        }

        /// <summary>
        /// icUcrBg 
        /// </summary>
        [Serializable]
        public class icUcrBg
        {
            public SByte[] data;
        }
        #endregion UcrBg;

        public class icViewingCondition
        {
            /// <summary>
            /// Two 12-byte XYZ values and a 4-byte illuminant code make a 28-byte body.
            /// </summary>
            public icXYZNumber illuminant;
            public icXYZNumber surround;
            public icIlluminant stdIluminant;
        }

        /// <summary>
        /// icCrdInfo  - rendering intent, PostScript 2
        /// </summary>
        public class icCrdInfo
        {
            [RememberSize]
            public UInt32 count;            // count = 36 + 4 * (postScript product name count + rendering name count)
            public SByte[] desc;
        }

        /// <summary>
        /// icColorantOrder 
        /// </summary>
        public class icColorantOrder
        {
            [RememberSize]
            public UInt32 count;              // count = 4 + numi8
            /// <summary>
            /// One byte per colorant, listing channel numbers in laydown order: {0, 1, 2, 3} lays
            /// four colorants down in channel order.
            /// </summary>
            public SByte[] data;
        }

        /// <summary>
        /// icColorantTableEntry 
        /// </summary>
        public class icColorantTableEntry
        {
            /// <summary>
            /// A 32-byte name plus three 16-bit PCS values makes each entry 38 bytes, the 38 in
            /// icColorantTable's formula.
            /// </summary>
            [ArraySize(32)]
            public SByte[] name;
            [ArraySize(3)]
            public Int16[] data;
        }

        /// <summary>
        /// icColorantTable 
        /// </summary>
        public class icColorantTable
        {
            [RememberSize]
            public UInt32 count;              // count = 4 + size * 38
            public icColorantTableEntry[] entry;
        }

        #region Tags

        [Serializable]
        public class icTagBase
        {
            /// <summary>
            /// Every …Type class below starts with this 8-byte base: the type signature, then four
            /// reserved bytes that the format requires to be zero. Read sig first to choose which
            /// class fits the tag body.
            /// </summary>
            public icTagTypeSignature sig;
            [ArraySize(4)]
            public Byte[] reserved;
        }

        [Serializable]
        public class icCurveType
        {
            /// <summary>
            /// Curve tags such as 'rTRC' may hold this 'curv' type or a 'para' type, so check
            /// tagBase.sig before using this class.
            /// </summary>
            public icTagBase tagBase;
            public icCurve curve;
        }

        [Serializable]
        public class icParametricCurveType
        {
            /// <summary>
            /// This class and icParametricCurveFullType share the 'para' signature; the short form
            /// fits only function type 0, so funcType decides which class to read.
            /// </summary>
            public icTagBase tagBase;
            public icParametricCurve curve;
        }

        [Serializable]
        public class icParametricCurveFullType
        {
            public icTagBase tagBase;
            public icParametricCurveFull curve;
        }

        [Serializable]
        public class icDataType
        {
            public icTagBase tagBase;
            public icData data;
        }

        [Serializable]
        public class icDateTimeType
        {
            public icTagBase tagBase;
            public icDateTimeNumber date;
        }

        [Serializable]
        public class icLut16Type
        {
            public icTagBase tagBase;
            public icLut16 lut;
        }

        [Serializable]
        public class icLut8Type
        {
            public icTagBase tagBase;
            public icLut8 lut;
        }

        [Serializable]
        public class icLutAtoBType
        {
            public icTagBase tagBase;
            public icLutAtoB lut;
        }

        [Serializable]
        public class icLutBtoAType
        {
            public icTagBase tagBase;
            public icLutBtoA lut;
        }

        [Serializable]
        public class icMeasurementType
        {
            public icTagBase tagBase;
            public icMeasurement measurement;
        }

        [Serializable]
        public class icNamedColor2Type
        {
            public icTagBase tagBase;
            public icNamedColor2 ncolor;
        }

        [Serializable]
        public class icProfileSequenceDescType
        {
            public icTagBase tagBase;
            public icProfileSequenceDesc desc;
        }

        [Serializable]
        public class icTextDescriptionType
        {
            public icTagBase tagBase;
            public icTextDescription desc;
        }

        [Serializable]
        public class icS15Fixed16ArrayType
        {
            public icTagBase tagBase;
            /// <summary>
            /// The value count is (tag size - 8) / 4, so nine values make a 44-byte tag.
            /// </summary>
            public icS15Fixed16Array data;
        }

        [Serializable]
        public class icScreeningType
        {
            public icTagBase tagBase;
            public icScreening screen;
        }

        [Serializable]
        public class icSignatureType
        {
            public icTagBase tagBase;
            /// <summary>
            /// A bare four-byte code; for the technology tag it is cast to icTechnologySignature.
            /// </summary>
            public UInt32 signature;
        }

        [Serializable]
        public class icTextType
        {
            public icTagBase tagBase;
            public icText data;
        }

        [Serializable]
        public class icU16Fixed16ArrayType
        {
            public icTagBase tagBase;
            public icU16Fixed16Array data;
        }

        [Serializable]
        public class icUcrBgType
        {
            public icTagBase tagBase;
            public icUcrBg data;
        }

        [Serializable]
        public class icUInt16ArrayType
        {
            public icTagBase tagBase;
            /// <summary>
            /// The value count is the tag size minus the 8-byte base, divided by the element width:
            /// 2 here, 4 for UInt32, 8 for UInt64 and 1 for UInt8. A 16-byte UInt16 tag therefore
            /// holds 4 values.
            /// </summary>
            public icUInt16Array data;
        }

        [Serializable]
        public class icUInt32ArrayType
        {
            public icTagBase tagBase;
            public icUInt32Array data;
        }

        [Serializable]
        public class icUInt64ArrayType
        {
            public icTagBase tagBase;
            public icUInt64Array data;
        }

        [Serializable]
        public class icUInt8ArrayType
        {
            public icTagBase tagBase;
            public icUInt8Array data;
        }

        [Serializable]
        public class icViewingConditionType
        {
            public icTagBase tagBase;
            public icViewingCondition view;
        }

        [Serializable]
        public class icXYZType
        {
            public icTagBase tagBase;
            /// <summary>
            /// A 20-byte tag holds (20 - 8) / 12 = 1 XYZNumber.
            /// </summary>
            public icXYZArray data;
        }

        [Serializable]
        public class icCrdInfoType
        {
            public icTagBase tagBase;
            public icCrdInfo info;
        }

        [Serializable]
        public class icColorantOrderType
        {
            public icTagBase tagBase;
            public icColorantOrder order;
        }

        [Serializable]
        public class icColorantTableType
        {
            public icTagBase tagBase;
            public icColorantTable table;
        }

        [Serializable]
        public class icChromaticAdaptationType
        {
            public icTagBase tagBase;
            /// <summary>
            /// Nine s15Fixed16 values stored row by row. The identity has 65536 at indices 0, 4 and
            /// 8, and the whole tag is 8 + 36 = 44 bytes.
            /// </summary>
            [ArraySize(9)]
            public Int32[] matrix;
        }

        [Serializable]
        public class icTag
        {
            /// <summary>
            /// Each entry is 12 bytes. offset counts from the start of the profile, and size covers
            /// the tag body including its 8-byte base.
            /// </summary>
            public icTagSignature sig;
            public UInt32 offset;
            public UInt32 size;
        }

        [Serializable]
        public class icTagList
        {
            /// <summary>
            /// The table takes 4 + 12 * count bytes right after the 128-byte header, so 10 tags
            /// fill bytes 128 to 251 and tag data can start at 252.
            /// </summary>
            [RememberSize]
            public UInt32 count;
            public icTag[] tags;
        }

        #endregion Tags

        #region Header format

        [Serializable]
        public class icHeader
        {
            /// <summary>
            /// The fields sum to 128 bytes: 24 through pcs, 12 for the date, 20 from magic through
            /// model, 8 for attributes, 4 for the intent, 12 for the illuminant, 4 for creator and
            /// 44 reserved. size is the length of the whole profile.
            /// </summary>
            public UInt32 size;
            public UInt32 cmmId;
            public UInt32 version;
            public icProfileClassSignature deviceClass;
            public icColorSpaceSignature colorSpace;
            public icColorSpaceSignature pcs;
            public icDateTimeNumber date;
            /// <summary>
            /// A file whose value here, after byte swapping, differs from icMagicNumber is not a
            /// profile in this format.
            /// </summary>
            public UInt32 magic;
            public icPlatformSignature platform;
            public UInt32 flags;
            public UInt32 manufacturer;
            public UInt32 model;
            public UInt64 attributes;
            /// <summary>
            /// Typed UInt32, so cast it to icRenderingIntent to read it; its values 0 to 3 also
            /// match the Intent enum in WelviMex.Basic.Lcms.
            /// </summary>
            public UInt32 renderingIntent;
            public icXYZNumber illuminant;
            public UInt32 creator;
            /// <summary>
            /// These 44 bytes bring the header to exactly 128 bytes.
            /// </summary>
            [ArraySize(44)]
            public Byte[] reserved;
        }

        #endregion Header format

        [Serializable]
        public class icProfile
        {
            /// <summary>
            /// Only the header and the tag table live here; each tag body is read separately at its
            /// icTag offset and size.
            /// </summary>
            public icHeader header;
            public icTagList tagList;
        }

        #region Signatures

        public enum icProfileClassSignature : uint
        {
            /// <summary>
            /// Each code packs four ASCII characters with the first in the high byte: 'mntr' gives
            /// the bytes 0x6D, 0x6E, 0x74, 0x72.
            /// </summary>
            icSigInputClass = 0x73636E72,  // 'scnr'
            icSigDisplayClass = 0x6D6E7472,  // 'mntr'
            icSigOutputClass = 0x70727472,  // 'prtr'
            icSigLinkClass = 0x6C696E6B,  // 'link'
            icSigAbstractClass = 0x61627374,  // 'abst'
            icSigColorSpaceClass = 0x73706163,  // 'spac'
            icSigNamedColorClass = 0x6E6D636C,  // 'nmcl'
            icMaxEnumClass = 0xFFFFFFFF
        }

        public enum icColorSpaceSignature : uint
        {
            /// <summary>
            /// Several members share a value: each icSigMCHnData equals the matching
            /// icSignColorData, so Enum.ToString may return either name. Compare numeric values,
            /// not names.
            /// </summary>
            icSigXYZData = 0x58595A20,  // 'XYZ '
            icSigLabData = 0x4C616220,  // 'Lab '
            icSigLuvData = 0x4C757620,  // 'Luv '
            icSigYCbCrData = 0x59436272,  // 'YCbr'
            icSigYxyData = 0x59787920,  // 'Yxy '
            icSigRgbData = 0x52474220,  // 'RGB '
            icSigGrayData = 0x47524159,  // 'GRAY'
            icSigHsvData = 0x48535620,  // 'HSV '
            icSigHlsData = 0x484c5320,  // 'HLS '
            icSigCmykData = 0x434D594B,  // 'CMYK'
            icSigCmyData = 0x434D5920,  // 'CMY '

            icSigMCH1Data = 0x31434C52,  // '1CLR'
            icSigMCH2Data = 0x32434C52,  // '2CLR'
            icSigMCH3Data = 0x33434C52,  // '3CLR'
            icSigMCH4Data = 0x34434C52,  // '4CLR'
            icSigMCH5Data = 0x35434C52,  // '5CLR'
            icSigMCH6Data = 0x36434C52,  // '6CLR'
            icSigMCH7Data = 0x37434C52,  // '7CLR'
            icSigMCH8Data = 0x38434C52,  // '8CLR'
            icSigMCH9Data = 0x39434C52,  // '9CLR'
            icSigMCHAData = 0x41434C52,  // 'ACLR'
            icSigMCHBData = 0x42434C52,  // 'BCLR'
            icSigMCHCData = 0x43434C52,  // 'CCLR'
            icSigMCHDData = 0x44434C52,  // 'DCLR'
            icSigMCHEData = 0x45434C52,  // 'ECLR'
            icSigMCHFData = 0x46434C52,  // 'FCLR'
            icSigMCHGData = 0x47434C52,  // 'GCLR'

            icSigNamedData = 0x6e6d636c,  // 'nmcl'

            icSig1colorData = 0x31434C52,  // '1CLR'
            icSig2colorData = 0x32434C52,  // '2CLR'
            icSig3colorData = 0x33434C52,  // '3CLR'
            icSig4colorData = 0x34434C52,  // '4CLR'
            icSig5colorData = 0x35434C52,  // '5CLR'
            icSig6colorData = 0x36434C52,  // '6CLR'
            icSig7colorData = 0x37434C52,  // '7CLR'
            icSig8colorData = 0x38434C52,  // '8CLR'
            icSig9colorData = 0x39434C52,  // '9CLR'
            icSig10colorData = 0x41434C52,  // 'ACLR'
            icSig11colorData = 0x42434C52,  // 'BCLR'
            icSig12colorData = 0x43434C52,  // 'CCLR'
            icSig13colorData = 0x44434C52,  // 'DCLR'
            icSig14colorData = 0x45434C52,  // 'ECLR'
            icSig15colorData = 0x46434C52,  // 'FCLR'
            icSig16colorData = 0x47434C52,  // 'GCLR'

            icMaxEnumData = 0xFFFFFFFF
        }

        public enum icPlatformSignature : uint
        {
            icSigMacintosh = 0x4150504C, // 'APPL'
            icSigMicrosoft = 0x4D534654, // 'MSFT'
            icSigSolaris = 0x53554E57, // 'SUNW'
            icSigSGI = 0x53474920, // 'SGI '
            icSigTaligent = 0x54474E54, // 'TGNT'
            icMaxEnumPlatform = 0xFFFFFFFF
        }

        public enum icRenderingIntent : uint
        {
            /// <summary>
            /// These four values equal those of Intent in WelviMex.Basic.Lcms, so a cast between
            /// the two enums keeps the meaning; values 0 to 2 also pick the A2Bn and B2An tag
            /// numbers.
            /// </summary>
            icPerceptual = 0,
            icRelativeColorimetric = 1,
            icSaturation = 2,
            icAbsoluteColorimetric = 3,
            icMaxEnumIntent = 0xFFFFFFFF
        }

        public enum icTagSignature : uint
        {
            /// <summary>
            /// The last digit matches icRenderingIntent: A2B0 perceptual, A2B1 relative
            /// colorimetric, A2B2 saturation; the B2An tags follow the same rule.
            /// </summary>
            icSigAToB0Tag = 0x41324230,  // 'A2B0'
            icSigAToB1Tag = 0x41324231,  // 'A2B1'
            icSigAToB2Tag = 0x41324232,  // 'A2B2'
            icSigBlueColorantTag = 0x6258595A,  // 'bXYZ'
            icSigBlueTRCTag = 0x62545243,  // 'bTRC'
            icSigBToA0Tag = 0x42324130,  // 'B2A0'
            icSigBToA1Tag = 0x42324131,  // 'B2A1'
            icSigBToA2Tag = 0x42324132,  // 'B2A2'
            icSigCalibrationDateTimeTag = 0x63616C74,  // 'calt'
            icSigCharTargetTag = 0x74617267,  // 'targ'
            icSigCopyrightTag = 0x63707274,  // 'cprt'
            icSigCrdInfoTag = 0x63726469,  // 'crdi'
            icSigDeviceMfgDescTag = 0x646D6E64,  // 'dmnd'
            icSigDeviceModelDescTag = 0x646D6464,  // 'dmdd'
            icSigGamutTag = 0x67616D74,  // 'gamt'
            icSigGrayTRCTag = 0x6B545243,  // 'kTRC'
            icSigGreenColorantTag = 0x6758595A,  // 'gXYZ'
            icSigGreenTRCTag = 0x67545243,  // 'gTRC'
            icSigLuminanceTag = 0x6C756d69,  // 'lumi'
            icSigMeasurementTag = 0x6D656173,  // 'meas'
            icSigMediaBlackPointTag = 0x626B7074,  // 'bkpt'
            icSigMediaWhitePointTag = 0x77747074,  // 'wtpt'
            icSigNamedColor2Tag = 0x6E636C32,  // 'ncl2'
            icSigPreview0Tag = 0x70726530,  // 'pre0'
            icSigPreview1Tag = 0x70726531,  // 'pre1'
            icSigPreview2Tag = 0x70726532,  // 'pre2'
            icSigProfileDescriptionTag = 0x64657363,  // 'desc'
            icSigProfileSequenceDescTag = 0x70736571,  // 'pseq'
            icSigPs2CRD0Tag = 0x70736430,  // 'psd0'
            icSigPs2CRD1Tag = 0x70736431,  // 'psd1'
            icSigPs2CRD2Tag = 0x70736432,  // 'psd2'
            icSigPs2CRD3Tag = 0x70736433,  // 'psd3'
            icSigPs2CSATag = 0x70733273,  // 'ps2s'
            icSigPs2RenderingIntentTag = 0x70733269,  // 'ps2i'
            icSigRedColorantTag = 0x7258595A,  // 'rXYZ'
            icSigRedTRCTag = 0x72545243,  // 'rTRC'
            icSigScreeningDescTag = 0x73637264,  // 'scrd'
            icSigScreeningTag = 0x7363726E,  // 'scrn'
            icSigTechnologyTag = 0x74656368,  // 'tech'
            icSigUcrBgTag = 0x62666420,  // 'bfd '
            icSigViewingCondDescTag = 0x76756564,  // 'vued'
            icSigViewingConditionsTag = 0x76696577,  // 'view'
            icSigColorantOrderTag = 0x636C726F,  // 'clro'
            icSigColorantTableTag = 0x636C7274,  // 'clrt'
            icSigChromaticAdaptationTag = 0x63686164,  // 'chad'
            icSigColorantTableOutTag = 0x636C6F74,  // 'clot'
            icSigEsr3Tag = 0x45737233, // 'Esr3'
            icMaxEnumTag = 0xFFFFFFFF
        }

        public enum icTagTypeSignature : uint
        {
            icSigCurveType = 0x63757276,  // 'curv'
            icSigDataType = 0x64617461,  // 'data'
            icSigDateTimeType = 0x6474696D,  // 'dtim'
            /// <summary>
            /// 'mft2' and 'mft1' go with icLut16Type and icLut8Type, and 'mAB ' and 'mBA ' below go
            /// with icLutAtoBType and icLutBtoAType.
            /// </summary>
            icSigLut16Type = 0x6d667432,  // 'mft2'
            icSigLut8Type = 0x6d667431,  // 'mft1'
            icSigMeasurementType = 0x6D656173,  // 'meas'
            icSigProfileSequenceDescType = 0x70736571,  // 'pseq'
            icSigS15Fixed16ArrayType = 0x73663332,  // 'sf32'
            icSigScreeningType = 0x7363726E,  // 'scrn'
            icSigSignatureType = 0x73696720,  // 'sig '
            icSigTextType = 0x74657874,  // 'text'
            icSigTextDescriptionType = 0x64657363,  // 'desc'
            icSigU16Fixed16ArrayType = 0x75663332,  // 'uf32'
            icSigUcrBgType = 0x62666420,  // 'bfd '
            icSigUInt16ArrayType = 0x75693136,  // 'ui16'
            icSigUInt32ArrayType = 0x75693332,  // 'ui32'
            icSigUInt64ArrayType = 0x75693634,  // 'ui64'
            icSigUInt8ArrayType = 0x75693038,  // 'ui08'
            icSigViewingConditionsType = 0x76696577,  // 'view'
            icSigXYZType = 0x58595A20,  // 'XYZ '
            /// <summary>
            /// Shares its value with icSigXYZType, and with icSigXYZData in the colour space enum,
            /// so Enum.ToString can return only one of these names.
            /// </summary>
            icSigXYZArrayType = 0x58595A20, // 'XYZ '
            icSigNamedColor2Type = 0x6E636C32,  // 'ncl2'
            icSigCrdInfoType = 0x63726469,  // 'crdi'
            icSigColorantOrderType = 0x636C726F,  // 'clro'
            icSigColorantTableType = 0x636C7274,  // 'clrt'
            icSigChromaticAdaptationType = 0x63686164,  // 'chad'
            icSiglutAtoBType = 0x6d414220,  // 'mAB '
            icSiglutBtoAType = 0x6d424120,  // 'mBA '
            icSigParametricCurveType = 0x70617261,  // 'para'
            icMaxEnumType = 0xFFFFFFFF
        }

        public enum icTechnologySignature : uint
        {
            /// <summary>
            /// Codes carried by icDescStruct.technology and by the technology tag through
            /// icSignatureType.signature.
            /// </summary>
            icSigDigitalCamera = 0x6463616D,  // 'dcam'
            icSigFilmScanner = 0x6673636E,  // 'fscn'
            icSigReflectiveScanner = 0x7273636E,  // 'rscn'
            icSigInkJetPrinter = 0x696A6574,  // 'ijet'
            icSigThermalWaxPrinter = 0x74776178,  // 'twax'
            icSigElectrophotographicPrinter = 0x6570686F,  // 'epho'
            icSigElectrostaticPrinter = 0x65737461,  // 'esta'
            icSigDyeSublimationPrinter = 0x64737562,  // 'dsub'
            icSigPhotographicPaperPrinter = 0x7270686F,  // 'rpho'
            icSigFilmWriter = 0x6670726E,  // 'fprn'
            icSigVideoMonitor = 0x7669646D,  // 'vidm'
            icSigVideoCamera = 0x76696463,  // 'vidc'
            icSigProjectionTelevision = 0x706A7476,  // 'pjtv'
            icSigCRTDisplay = 0x43525420,  // 'CRT '
            icSigPMDisplay = 0x504D4420,  // 'PMD '
            icSigAMDisplay = 0x414D4420,  // 'AMD '
            icSigPhotoCD = 0x4B504344,  // 'KPCD'
            icSigPhotoImageSetter = 0x696D6773,  // 'imgs'
            icSigGravure = 0x67726176,  // 'grav'
            icSigOffsetLithography = 0x6F666673,  // 'offs'
            icSigSilkscreen = 0x73696C6B,  // 'silk'
            icSigFlexography = 0x666C6578,  // 'flex'
            icMaxEnumTechnology = 0xFFFFFFFF
        }
        #endregion  Signatures
        #endregion ICC Profile Format
    }
}
