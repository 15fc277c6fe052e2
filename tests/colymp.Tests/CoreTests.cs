/*
 * Checks the core pieces the job tests lean on: ICC profiles written and read by the program and
 * compared with lcms2, image and raw files loaded with their colour profiles, colour maths, the
 * morphing grid, measurement bookkeeping, chart layouts, lookup-table interpolation and document
 * change tracking. Small helpers turn vectors into bytes or doubles and compare sequences within a
 * tolerance. Lcms gives lcms2's own pixel conversion as the reference value. Tests that write
 * files put them in a core folder under TestApp.Scratch.
 */
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;
using AppKit;
using MathNet.Numerics.LinearAlgebra;
using SkiaSharp;
using WelviMex.Basic;
using WelviMex.Basic.Icc;
using WelviMex.Basic.Lcms;
using WelviMex.Common;
using WelviMex.ProfilerBasic;
using BasicRes = WelviMex.Basic.Properties.Resources;
using Sig = WelviMex.Basic.Icc.IccFormat.icTagSignature;
using Status = WelviMex.Common.PrintConfig.enmStatus;

namespace colymp.Tests
{
    /// <summary>Rules of the core (001) the jobs rest on that no job test looks at closely.</summary>
    public class CoreTests
    {
        /// <summary>
        /// These lcms2 entry points are called directly: one reads a profile's description text,
        /// and the others build and save a grey profile with a gamma curve.
        /// </summary>
        [DllImport(NativeMethods.lcmsLib)]
        static extern uint cmsGetProfileInfoASCII(IntPtr profile, int info, string language, string country, byte[] buffer, uint size);
        [DllImport(NativeMethods.lcmsLib)]
        static extern IntPtr cmsD50_xyY();
        [DllImport(NativeMethods.lcmsLib)]
        static extern IntPtr cmsBuildGamma(IntPtr context, double gamma);
        [DllImport(NativeMethods.lcmsLib)]
        static extern IntPtr cmsCreateGrayProfile(IntPtr whitePoint, IntPtr transferFunction);
        [DllImport(NativeMethods.lcmsLib)]
        static extern bool cmsSaveProfileToMem(IntPtr profile, byte[] memory, ref uint bytesNeeded);

        /// <summary>
        /// Passes only when both sequences have the same length and every pair differs by at most
        /// tolerance. For example, [200, 60, 40] against [198, 61, 43] with tolerance 3 passes. The
        /// failure message lists both sequences in full.
        /// </summary>
        static void Near(IEnumerable<double> expected, IEnumerable<double> actual, double tolerance)
        {
            double[] e = expected.ToArray(), a = actual.ToArray();
            Assert.True(e.Length == a.Length && e.Zip(a).All(p => Math.Abs(p.First - p.Second) <= tolerance), $"[{string.Join(", ", e)}] expected, [{string.Join(", ", a)}] found");
        }

        static Vector V(params double[] v) => new Vector(v);

        /// <summary>
        /// Scales 0..1 components to bytes with Math.Round, so 0.25 gives 63.75 and then 64;
        /// comparing bytes lets exact checks ignore tiny floating-point differences.
        /// </summary>
        static byte[] Rgb255(Vector v) => v.Select(c => (byte)Math.Round(c * 255)).ToArray();

        /// <summary>
        /// Widens bytes to doubles so byte results can go through Near.
        /// </summary>
        static IEnumerable<double> D(byte[] b) => b.Select(x => (double)x);

        // lcms2's own relative colorimetric 8-bit conversion of one pixel, the reference for the program's.
        static byte[] Lcms(byte[] from, byte[] to, byte[] rgb)
        {
            // lcms2's pixel-format word: RGB colour space in the bits from 16, three channels in
            // the bits from 3, and one byte per channel; it is used for both input and output.
            const uint TYPE_RGB_8 = (4 << 16) | (3 << 3) | 1;
            IntPtr src = NativeMethods.cmsOpenProfileFromMem(from, (uint)from.Length), dst = NativeMethods.cmsOpenProfileFromMem(to, (uint)to.Length);
            var t = NativeMethods.cmsCreateTransform(src, TYPE_RGB_8, dst, TYPE_RGB_8, Intent.INTENT_RELATIVE_COLORIMETRIC, 0);
            var result = new byte[3];
            NativeMethods.cmsDoTransform(t, rgb, result, 1);
            // The transform is freed before the two profiles it was built from.
            NativeMethods.cmsDeleteTransform(t);
            NativeMethods.cmsCloseProfile(src);
            NativeMethods.cmsCloseProfile(dst);
            return result;
        }

        [Fact]
        public void IccProfile_WrittenProfileReadsBackEqual_AndLcmsReadsItsDescription()
        {
            var profile = new IccProfile();
            // A fixed creation date, so the header date can be compared field by field after
            // reading.
            profile.Init(new DateTime(2024, 5, 6, 7, 8, 9));
            profile.AddTag(new IccTagXYZ(Sig.icSigMediaWhitePointTag) { Xyz = V(0.9642, 1.0, 0.8249) });
            profile.AddTag(new IccTagDesc(Sig.icSigProfileDescriptionTag) { Text = "first" });
            profile.AddTag(new IccTagText(Sig.icSigCopyrightTag) { Text = "welviMex" });
            // A second description tag with the same signature replaces the first: the read-back
            // text is MyPrinter, and the tag count at byte 128 is 4, not 5.
            profile.AddTag(new IccTagDesc(Sig.icSigProfileDescriptionTag) { Text = "MyPrinter" });
            ushort[] inTable = { 0, 1000, 65535 }, outTable = { 0, 20000, 40000, 65535 };
            // Two grid points on each of three inputs give 2 × 2 × 2 = 8 nodes with three outputs
            // each, so 24 CLUT values; the largest, 23 × 2731 = 62813, still fits a ushort. The
            // input tables have 3 entries and the output tables 4.
            var lut = new IccTagLut16(Sig.icSigAToB0Tag)
            {
                ClutPoints = 2,
                Clut = Enumerable.Range(0, 24).Select(i => (ushort)(i * 2731)).ToArray(),
                InputTables = new[] { inTable, inTable, inTable },
                OutputTables = new[] { outTable, outTable, outTable },
            };
            profile.AddTag(lut);
            var bytes = profile.GenProfileBytes();
            // By the ICC layout, the 128-byte header begins with the profile size and has the acsp
            // signature at byte 36, so the tag count sits at byte 128.
            Assert.Equal((uint)bytes.Length, BinaryPrimitives.ReadUInt32BigEndian(bytes));
            Assert.Equal(IccFormat.icMagicNumber, BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(36)));
            Assert.Equal(4u, BinaryPrimitives.ReadUInt32BigEndian(bytes.AsSpan(128)));

            var read = new IccProfile();
            read.ReadProfile(new MemoryStream(bytes));
            var h = read.Header;
            Assert.Equal((IccFormat.icProfileClassSignature.icSigOutputClass, IccFormat.icColorSpaceSignature.icSigLabData), (h.deviceClass, h.pcs));
            Assert.Equal(new[] { 2024, 5, 6, 7, 8, 9 }, new int[] { h.date.year, h.date.month, h.date.day, h.date.hours, h.date.minutes, h.date.seconds });
            Near(new[] { 0.9642, 1.0, 0.8249 }, ((IccTagXYZ)read.GetTag(Sig.icSigMediaWhitePointTag)).Xyz, 1e-4);
            Assert.Equal("MyPrinter", ((IccTagDesc)read.GetTag(Sig.icSigProfileDescriptionTag)).Text);
            Assert.Equal("welviMex", ((IccTagText)read.GetTag(Sig.icSigCopyrightTag)).Text);
            var readLut = (IccTagLut16)read.GetTag(Sig.icSigAToB0Tag);
            Assert.Equal(lut.Clut, readLut.Clut);
            Assert.Equal(lut.InputTables, readLut.InputTables);
            Assert.Equal(lut.OutputTables, readLut.OutputTables);
            // Writing the read profile again must give the very same bytes, so reading keeps
            // everything the writer puts out.
            Assert.Equal(bytes, read.GenProfileBytes());

            // A lutAtoB/lutBtoA CLUT header: sixteen grid sizes, then the precision.
            object clutHeader = new IccFormat.icCLutStruct();
            // The 20 bytes run from 9 to 28: the first 16 fill the grid sizes, and the 17th, 25,
            // is the precision.
            new StructReader(new MemoryStream(Enumerable.Range(9, 20).Select(i => (byte)i).ToArray())).ReadObject(ref clutHeader);
            Assert.Equal(25, ((IccFormat.icCLutStruct)clutHeader).prec);

            var lcms = NativeMethods.cmsOpenProfileFromMem(bytes, (uint)bytes.Length);
            Assert.NotEqual(IntPtr.Zero, lcms);
            var desc = new byte[64];
            // Info 0 asks lcms2 for the description; the count returned may include the
            // terminating zero, which TrimEnd drops.
            var n = cmsGetProfileInfoASCII(lcms, 0, "en", "US", desc, (uint)desc.Length);
            NativeMethods.cmsCloseProfile(lcms);
            Assert.Equal("MyPrinter", Encoding.ASCII.GetString(desc, 0, (int)n).TrimEnd('\0'));
        }

        [Fact]
        public void IccProfile_ReadsRealProfiles_AndBrokenDataGivesUndefinedDescription()
        {
            // WPF_sRGB is Debian icc-profiles-free's sRGB.icc.
            var srgb = new IccProfile();
            srgb.ReadProfile(new MemoryStream(BasicRes.WPF_sRGB));
            var h = srgb.Header;
            Assert.Equal(((uint)BasicRes.WPF_sRGB.Length, 0x02300000u, 12), (h.size, h.version, srgb.Tags.Count));
            Assert.Equal((IccFormat.icProfileClassSignature.icSigDisplayClass, IccFormat.icColorSpaceSignature.icSigRgbData, IccFormat.icColorSpaceSignature.icSigXYZData), (h.deviceClass, h.colorSpace, h.pcs));
            Near(new[] { 0.43585, 0.22238, 0.01392 }, ((IccTagXYZ)srgb.GetTag(Sig.icSigRedColorantTag)).Xyz, 1e-5);
            Assert.Equal("sRGB", IccHelper.GetICCDesc(new MemoryStream(BasicRes.WPF_sRGB)));

            // Only the first 300 bytes are passed: the header and part of the tag table, not
            // enough to reach the description. GetICCDesc then returns the resource text for an
            // undefined description.
            Assert.Equal(BasicRes.ProfileDescTagIsUndefined, IccHelper.GetICCDesc(new MemoryStream(BasicRes.WPF_sRGB, 0, 300)));
            var moved = BasicRes.WPF_sRGB.ToArray();
            // The tag table starts at byte 132, after the 128-byte header and the 4-byte count,
            // with 12 bytes per entry (signature, offset, size). So 132 + 12 + 4 = 148 is the
            // offset field of the second entry, which is set here to 7000.
            BinaryPrimitives.WriteUInt32BigEndian(moved.AsSpan(132 + 12 + 4), 7000);
            // ReadProfile rejects the moved offset with InvalidDataException, while GetICCDesc
            // returns the undefined text for the same bytes.
            Assert.Throws<InvalidDataException>(() => new IccProfile().ReadProfile(new MemoryStream(moved)));
            Assert.Equal(BasicRes.ProfileDescTagIsUndefined, IccHelper.GetICCDesc(new MemoryStream(moved)));
        }

        [Fact]
        public void ImageFiles_EmbeddedProfileIsUsed_UntaggedIsSrgb_LargePhotoIsScaled()
        {
            var dir = Directory.CreateDirectory(Path.Combine(TestApp.Scratch, "core")).FullName;
            using var sk = new SKBitmap(300, 200);
            using (var canvas = new SKCanvas(sk))
            {
                // The left half (x 0 to 149) is (200, 60, 40) and the right half (x 150 to 299) is
                // (30, 90, 220), so sample points in either half have a known colour.
                canvas.Clear(new SKColor(200, 60, 40));
                canvas.DrawRect(150, 0, 150, 200, new SKPaint { Color = new SKColor(30, 90, 220) });
            }
            var png = Path.Combine(dir, "untagged.png");
            File.WriteAllBytes(png, sk.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            // JPEGs with a profile in an APP2 ICC_PROFILE segment right after SOI, first Adobe RGB.
            var icc = BasicRes.WPF_aRGB_inclDesc;
            var jpeg = sk.Encode(SKEncodedImageFormat.Jpeg, 100).ToArray();
            // The APP2 length counts its own 2 bytes, the 12-byte name ICC_PROFILE\0, a sequence
            // number and a chunk count (1 and 1), and then the profile, hence profile length + 16,
            // written big-endian. One chunk holds the whole profile, so the profile must stay
            // under 65535 − 16 bytes.
            byte[] Tagged(byte[] profile) => jpeg.Take(2).Concat(new byte[] { 0xFF, 0xE2, (byte)((profile.Length + 16) >> 8), (byte)(profile.Length + 16) })
                .Concat(Encoding.ASCII.GetBytes("ICC_PROFILE\0\x01\x01")).Concat(profile).Concat(jpeg.Skip(2)).ToArray();
            var jpg = Path.Combine(dir, "adobe.jpg");
            File.WriteAllBytes(jpg, Tagged(icc));

            var untagged = new LBBitmapCM(png);
            // A PNG with no embedded profile gets the sRGB profile bytes.
            Assert.Equal(BasicRes.WPF_sRGB, untagged.ColorProfile.GetByteArray());
            Assert.Equal("sRGB", untagged.ColorProfile.GetDescription());

            // With 20000 as the second argument, the 300 × 200 image keeps its size; with 100
            // (below), it comes out at 150 × 100.
            var tagged = new LBBitmapCM(jpg, 20000);
            Assert.Equal(icc, tagged.ColorProfile.GetByteArray());
            Assert.Equal("Adobe RGB (1998)", tagged.ColorProfile.GetDescription());
            Assert.Equal((300, 200), (tagged.Bitmap.Width, tagged.Bitmap.Height));
            // (75, 100) lies in the left half. The NotEqual check shows the Adobe RGB to sRGB
            // conversion really moves this colour, so matching lcms2 within one step per channel
            // cannot pass by leaving pixels unchanged.
            var source = Rgb255(tagged.Bitmap.GetPixel(75, 100));
            var expected = Lcms(icc, BasicRes.WPF_sRGB, source);
            Assert.NotEqual(source, expected);
            Near(D(expected), D(Rgb255(tagged.Bitmap.CreateColorConvertedBitmap(BasicRes.WPF_sRGB, NSColorRenderingIntent.RelativeColorimetric).GetPixel(75, 100))), 1);

            var scaled = new LBBitmapCM(jpg, 100);
            Assert.Equal((150, 100, "Adobe RGB (1998)"), (scaled.Bitmap.Width, scaled.Bitmap.Height, scaled.ColorProfile.GetDescription()));
            // In the 150-wide result, x = 37 is in the left half and x = 112 in the right;
            // tolerance 3 covers JPEG and scaling error. The bitmap keeps the source values, not
            // sRGB ones.
            Near(new[] { 200.0, 60, 40 }, D(Rgb255(scaled.Bitmap.GetPixel(37, 50))), 3);
            Near(new[] { 30.0, 90, 220 }, D(Rgb255(scaled.Bitmap.GetPixel(112, 50))), 3);

            // A photo with a grey profile is scaled in RGB as well.
            var grey = new byte[4096];
            uint greySize = (uint)grey.Length;
            // Builds a grey profile with the D50 white point and a gamma 2.2 curve in lcms2's
            // default context (IntPtr.Zero) and saves it into the 4096-byte buffer. greySize goes
            // in as the buffer size and comes back as the bytes used, and the buffer is then
            // trimmed to that length.
            Assert.True(cmsSaveProfileToMem(cmsCreateGrayProfile(cmsD50_xyY(), cmsBuildGamma(IntPtr.Zero, 2.2)), grey, ref greySize));
            grey = grey.Take((int)greySize).ToArray();
            var greyJpg = Path.Combine(dir, "grey.jpg");
            File.WriteAllBytes(greyJpg, Tagged(grey));
            var greyScaled = new LBBitmapCM(greyJpg, 100).Bitmap;
            // Even with a grey data space, the scaled result has the halved size.
            Assert.Equal((150, 100), (greyScaled.Width, greyScaled.Height));
        }

        // A minimal DNG (16-bit RGGB mosaic, identity colour matrix): left half red, right half blue.
        static void WriteDng(string file, int w, int h)
        {
            // Each entry holds a TIFF tag number, its field type, the value bytes and the value
            // count. Entries are written in list order, which is ascending tag order, as TIFF
            // requires.
            var tags = new List<(ushort tag, ushort type, byte[] data, int count)>();
            // Type 3 (SHORT) packs each value into 2 bytes, type 1 (BYTE) into 1, and every other
            // type into 4. For the RATIONAL types 5 and 10, values come in numerator and
            // denominator pairs, so count 9 takes 18 values.
            void Tag(ushort tag, ushort type, int count, params uint[] v) =>
                tags.Add((tag, type, v.SelectMany(x => type == 3 ? BitConverter.GetBytes((ushort)x) : type == 1 ? new[] { (byte)x } : BitConverter.GetBytes(x)).ToArray(), count));
            var pixels = Enumerable.Range(0, w * h).SelectMany(i =>
            {
                // Row parity plus column parity: even row and even column give 0 (red), one odd
                // index gives 1 (green), and both odd give 2 (blue), the RGGB order declared by
                // tag 33422. For example, i = w + 1 is row 1, column 1, so 2.
                int c = i / w % 2 + i % w % 2;  // 0 red, 1 green, 2 blue
                // Columns left of w / 2 are strong in red (40000 at red sites) and the rest in
                // blue; green is 12000 on both sides.
                return BitConverter.GetBytes((ushort)(i % w < w / 2 ? new[] { 40000, 12000, 6000 }[c] : new[] { 6000, 12000, 40000 }[c]));
            }).ToArray();
            // 16 bits per sample, no compression, photometric 32803 (colour filter array) and one
            // strip of h rows.
            Tag(254, 4, 1, 0); Tag(256, 4, 1, (uint)w); Tag(257, 4, 1, (uint)h); Tag(258, 3, 1, 16); Tag(259, 3, 1, 1); Tag(262, 3, 1, 32803);
            tags.Add((271, 2, Encoding.ASCII.GetBytes("Test\0"), 5)); Tag(273, 4, 1, 0); Tag(277, 3, 1, 1); Tag(278, 4, 1, (uint)h); Tag(279, 4, 1, (uint)pixels.Length);
            // A 2 × 2 filter pattern 0, 1, 1, 2, DNG version 1.4 and a white level of 65535.
            Tag(33421, 3, 2, 2, 2); Tag(33422, 1, 4, 0, 1, 1, 2); Tag(50706, 1, 4, 1, 4, 0, 0); Tag(50717, 4, 1, 65535);
            // ColorMatrix1 as nine SRATIONAL pairs forming the identity, an as-shot neutral of 1/1
            // for each channel, and calibration illuminant 21.
            Tag(50721, 10, 9, 1, 1, 0, 1, 0, 1, 0, 1, 1, 1, 0, 1, 0, 1, 0, 1, 1, 1); Tag(50728, 5, 3, 1, 1, 1, 1, 1, 1); Tag(50778, 3, 1, 21);
            // Out-of-line values start after the 8-byte header, the 2-byte entry count, 12 bytes
            // per entry and the 4-byte next-IFD offset; with 18 tags that is 230. extra sums the
            // values longer than 4 bytes (5 for the make, 72 for the matrix, 24 for the neutral:
            // 101), so the pixels start at 331.
            int dataAt = 8 + 2 + tags.Count * 12 + 4, extra = tags.Where(t => t.data.Length > 4).Sum(t => t.data.Length);
            using var bw = new BinaryWriter(File.Create(file));
            // A little-endian (II) TIFF with magic number 42 and its only IFD at byte 8.
            bw.Write(new byte[] { 0x49, 0x49, 42, 0 }); bw.Write(8u); bw.Write((ushort)tags.Count);
            var blobs = new List<byte>();
            foreach (var t in tags)
            {
                bw.Write(t.tag); bw.Write(t.type); bw.Write((uint)t.count);
                // The strip offset is not taken from the tag's own data; it points past the
                // header, the IFD and all out-of-line values, where the pixels go. Values of up to
                // 4 bytes are stored inline, padded with zeros. Longer ones get an offset into
                // blobs, which are written in the same order right after the IFD, so each offset
                // matches.
                if (t.tag == 273) bw.Write((uint)(dataAt + extra));
                else if (t.data.Length <= 4) bw.Write(t.data.Concat(new byte[4 - t.data.Length]).ToArray());
                else { bw.Write((uint)(dataAt + blobs.Count)); blobs.AddRange(t.data); }
            }
            // A zero next-IFD offset ends the directory chain; blobs and then pixels follow, in
            // the order the offsets assumed.
            bw.Write(0u); bw.Write(blobs.ToArray()); bw.Write(pixels);
        }

        [Fact]
        public void RawPhoto_IsDevelopedByDcrawEmu()
        {
            var dng = Path.Combine(Directory.CreateDirectory(Path.Combine(TestApp.Scratch, "core")).FullName, "photo.dng");
            WriteDng(dng, 64, 48);
            var raw = new LBBitmapCM(dng);
            Assert.True(raw.IsFromRaw);
            Assert.Equal((32, 24), (raw.Bitmap.Width, raw.Bitmap.Height));  // dcraw_emu -h gives half size
            // x = 4 is in the left (red) half of the 32-wide result and x = 28 in the right (blue)
            // half; row 12 is mid-height.
            var left = raw.Bitmap.GetPixel(4, 12);
            var right = raw.Bitmap.GetPixel(28, 12);
            // Components are 0..1. Each side must be dominated by its own colour, with the other
            // component under half of it.
            Assert.True(left[0] > 0.5 && left[2] < left[0] / 2, HeMe.ToStringPlain(left));
            Assert.True(right[2] > 0.5 && right[0] < right[2] / 2, HeMe.ToStringPlain(right));
        }

        [Fact]
        public void MunsellTable_IsTheLabIdentity()
        {
            // The loaded table must map Lab to itself: each probe, including the range corners (0,
            // −128, 127) and (100, 127, −128), must come back within 0.01.
            var sim = new MunselSim(null, MunselSim.LoadMunsellLut());
            foreach (var lab in new[] { V(50, 0, 0), V(0, -128, 127), V(100, 127, -128), V(23.4, 57.1, -12.9), V(77.7, -40.2, 5.5), V(12.3, 3.3, 99.9), V(64.2, 90.1, 30.7) })
                Near(lab, sim.LabToMunsell(lab), 0.01);
        }

        [Fact]
        public void ColorMaths_KnownValuesAndRoundTrips()
        {
            var d50 = new WhitePoint(WhitePoint.WPType.D50White).Xyz;
            var lab = new ColorCalcLab(d50);
            // The D50 white is L* 100 with a* and b* 0, by the definition of CIELAB relative to
            // that white.
            Near(new[] { 100.0, 0, 0 }, lab.XyzToLab(d50), 1e-9);
            // sRGB white comes out as D50, so SrgbToXYZ gives D50-relative values. The Lab figures
            // below (mid grey at L* about 53.39, red at about 54.29, 80.8, 69.9) are D50 ones.
            Near(d50, ColorCalc.SrgbToXYZ(V(1, 1, 1)), 2e-3);
            Near(new[] { 53.39, 0, 0 }, lab.XyzToLab(ColorCalc.SrgbToXYZ(V(0.5, 0.5, 0.5))), 0.1);
            Near(new[] { 54.29, 80.8, 69.9 }, lab.XyzToLab(ColorCalc.SrgbToXYZ(V(1, 0, 0))), 0.5);
            // Round trips: sRGB to XYZ and back within 1e-4, and XYZ to Lab and back within 1e-12.
            // A component of 0.02 falls in sRGB's linear segment below 0.04045.
            foreach (var rgb in new[] { V(0.02, 0.01, 0.03), V(0.9, 0.2, 0.4), V(0.5, 0.5, 0.5), V(0.1, 0.7, 0.95) })
            {
                var xyz = ColorCalc.SrgbToXYZ(rgb);
                Near(rgb, ColorCalc.XyzToSrgb(xyz), 1e-4);
                Near(xyz, lab.LabToXyz(lab.XyzToLab(xyz)), 1e-12);
            }
        }

        [Fact]
        public void Morphing_FinerAndCoarserGridKeepTheNodes_AndInterpolateBetween()
        {
            var m = new Morphing();
            // GetGridElement returns the node itself, so writing into it moves node (1, 1) of the
            // 2 × 2 grid to (0.8, 0.95).
            var moved = m.GetGridElement(new[] { 1, 1 });
            (moved[0], moved[1]) = (0.8, 0.95);
            var corners = new[] { new[] { 0, 0 }, new[] { 0, 1 }, new[] { 1, 0 }, new[] { 1, 1 } };
            var before = corners.Select(c => m.GetGridElement(c).ToArray()).ToArray();
            var probes = new[] { V(0.5, 0.5), V(0.5, 0), V(1, 1), V(0.25, 0.75), V(0.1, 0.6) };
            var mapped = probes.Select(p => m.OrigToMorphed(p).ToArray()).ToArray();
            // The other three nodes keep their start places, 0.1 or 0.9 on each axis, so the
            // centre probe maps to the plain mean of the four nodes: x = (0.1 + 0.1 + 0.9 + 0.8) /
            // 4 = 0.475. The probe (0.5, 0) lies on the bottom edge between (0.1, 0.1) and (0.9,
            // 0.1), hence (0.5, 0.1).
            Near(new[] { (0.1 + 0.1 + 0.9 + 0.8) / 4, (0.1 + 0.9 + 0.1 + 0.95) / 4 }, mapped[0], 1e-12);
            Near(new[] { 0.5, 0.1 }, mapped[1], 1e-12);
            Near(new[] { 0.8, 0.95 }, mapped[2], 1e-12);

            // One refinement gives 3 nodes per axis; the new middle node takes the value the old
            // grid interpolated there.
            m.IncPrecision();
            Near(mapped[0], m.GetGridElement(new[] { 1, 1 }), 1e-12);
            // A second refinement gives 5 (each step turns n nodes into 2n − 1), so old corner
            // indices 0 and 1 become 0 and 4, and every probe still maps as before.
            m.IncPrecision();
            Assert.Equal(5, m.Precision);
            for (int i = 0; i < corners.Length; i++)
                Near(before[i], m.GetGridElement(corners[i].Select(c => c * 4).ToArray()), 1e-12);
            for (int i = 0; i < probes.Length; i++)
                Near(mapped[i], m.OrigToMorphed(probes[i]), 1e-12);

            // Coarsening goes 5 → 3 → 2, and the third call leaves 2; the corner nodes come back
            // unchanged.
            m.DecPrecision();
            m.DecPrecision();
            m.DecPrecision();
            Assert.Equal(2, m.Precision);
            for (int i = 0; i < corners.Length; i++)
                Near(before[i], m.GetGridElement(corners[i]), 1e-12);
        }

        [Fact]
        public void Measurements_NewPhotoKeepsMeasuredOnes_DeletingFallsBackToPhotoStep_StatusNeverDrops()
        {
            _ = TestApp.Scratch;
            var cfg = new PrintConfig();
            cfg.AdaptCaliStatus(Status.PhotoFin);
            var first = cfg.LastMeasurement;
            first.Chart = new EdlChart();
            // An equidistant layout with 3 levels per channel has 3 × 3 × 3 = 27 patches, the
            // count checked later.
            first.Chart.CreateEquiRGBLayout(3);
            // While the last measurement is not yet measured, PrepareMeasurement keeps it.
            cfg.PrepareMeasurement();
            Assert.Same(first, cfg.LastMeasurement);
            first.IsMeasured = true;
            // Once a measurement is done, EvalFin is accepted, but moving on to PrintFin returns
            // false.
            Assert.True(cfg.AdaptCaliStatus(Status.EvalFin));
            Assert.False(cfg.AdaptCaliStatus(Status.PrintFin));

            // With the last measurement done, a new one is added with a new chart of the same 27
            // patches. It does not count until it is measured, so the count stays 1.
            cfg.PrepareMeasurement();
            Assert.NotSame(first.Chart, cfg.LastMeasurement.Chart);
            Assert.Equal((27, true, 1), (cfg.LastMeasurement.Chart.AllPatchesMeasurement().Count(), first.IsMeasured, cfg.NoOfEffectiveMeasurements));
            cfg.LastMeasurement.IsMeasured = true;
            Assert.Equal((2, Status.EvalFin), (cfg.NoOfEffectiveMeasurements, cfg.CaliStatus));
            // Removing one of two measured measurements keeps EvalFin.
            cfg.DeleteLastMeasurement();
            Assert.Equal((1, Status.EvalFin), (cfg.NoOfEffectiveMeasurements, cfg.CaliStatus));
            // Deleting the only measurement keeps the object as LastMeasurement but stops counting
            // it, and the status drops back to PhotoFin.
            cfg.DeleteLastMeasurement();
            Assert.Same(first, cfg.LastMeasurement);
            Assert.Equal((0, Status.PhotoFin), (cfg.NoOfEffectiveMeasurements, cfg.CaliStatus));

            first.IsMeasured = true;
            cfg.PrepareMeasurement();
            cfg.LastMeasurement.IsMeasured = true;
            cfg.AdaptCaliStatus(Status.EvalFin);
            // DeleteAllMeasurements leaves one uncounted measurement whose chart still has 27
            // patches, with the status at PhotoFin.
            cfg.DeleteAllMeasurements();
            Assert.Equal((0, Status.PhotoFin, 27), (cfg.NoOfEffectiveMeasurements, cfg.CaliStatus, cfg.LastMeasurement.Chart.AllPatchesMeasurement().Count()));
        }

        [Fact]
        public void Chart_EquiRgbLayout_GivesEveryPatchItsOwnCell_AndBitmapDrawsItsColour()
        {
            _ = TestApp.Scratch;
            var chart = new EdlChart();
            // 10 levels per channel give 10³ = 1000 normal patches, each with a different printed
            // colour, plus 25 white patches.
            chart.CreateEquiRGBLayout(10);
            var normal = chart.AllPatches(ChartPatchType.Normal).ToList();
            Assert.Equal((1000, 1000), (normal.Count, normal.Select(p => string.Join(",", Rgb255(p.PrintRGB))).Distinct().Count()));
            Assert.Equal(25, chart.AllPatches(ChartPatchType.White).Count());
            var all = Enum.GetValues<ChartPatchType>().SelectMany(chart.AllPatches).ToList();
            Assert.Equal(all.Count, all.Select(p => (p.Row, p.Column)).Distinct().Count());

            var bmp = chart.CreateBitmap("chart.pcf");
            // Cells are square and 1350 / columns pixels wide by integer division (40 columns
            // would give 33). The bitmap has a 75-pixel band above the grid, and each cell is
            // sampled at its centre.
            int columns = all.Max(p => p.Column) + 1, rows = all.Max(p => p.Row) + 1, size = 1350 / columns;
            Assert.Equal((columns * size, rows * size + 75), (bmp.Width, bmp.Height));
            foreach (var p in all)
                Assert.Equal(Rgb255(p.PrintRGB), Rgb255(bmp.GetPixel(p.Column * size + size / 2, 75 + p.Row * size + size / 2)));

            // A patch added later makes a new layout, not one on top of the old.
            chart.AddPatch(new ChartPatch { PrintRGB = V(0.5, 0.25, 0.75) });
            // FinalizeLayout lays out all patches again: 1001 normal patches, still 25 white ones,
            // and no two sharing a cell.
            chart.FinalizeLayout();
            all = Enum.GetValues<ChartPatchType>().SelectMany(chart.AllPatches).ToList();
            Assert.Equal((1001, 25), (chart.AllPatches(ChartPatchType.Normal).Count(), chart.AllPatches(ChartPatchType.White).Count()));
            Assert.Equal(all.Count, all.Select(p => (p.Row, p.Column)).Distinct().Count());
        }

        // A special layout has no base row or column: under light falling off to the right, every
        // grey patch measures the same once the white corners' gains are interpolated at its place.
        [Fact]
        public void Chart_SpecialLayout_WhiteGainsEvenOutTheLight()
        {
            var chart = new EdlChart();
            chart.CreateSpecialLayout(2, 6, 6);
            var bmp = new LBBitmap(600, 600);
            var white = ColorCalc.SrgbToXYZ(V(1, 1, 1));
            foreach (var p in chart.AllPatches(ChartPatchType.White).Concat(chart.AllPatches(ChartPatchType.Normal)))
                bmp.FillRectangle(ColorCalc.XyzToSrgb(white * ((p.PatchType == ChartPatchType.White ? 1 : 0.4) / (1 + 0.25 * p.Column))), 60 + 80 * p.Column, 60 + 80 * p.Row, 80, 80);
            chart.MeasureChart(bmp, 0.5, new Morphing(), new ProgressItem(100), new ColorCalcRGBToXYZ(BasicRes.WPF_sRGB));
            // The green channel of each grey patch should come out nearly the same everywhere once
            // the white gains are applied; a spread under 0.02 is accepted.
            var greys = chart.AllPatches(ChartPatchType.Normal).Select(p => p.MeasureRGB[1]).ToList();
            Assert.True(greys.Max() - greys.Min() < 0.02, string.Join(", ", greys));
        }

        // Interpolation follows entries changed after a first lookup; a fill with no holes changes nothing.
        [Fact]
        public void MultiDim_ChangedEntriesAreInterpolated_FillWithoutHolesKeepsTheData()
        {
            // Three inputs with 2 points each give 8 entries, with entry i holding i. Both
            // expected values equal half of entry 0 plus entry 7: (0 + 7) / 2 = 3.5 and (0 + 15) /
            // 2 = 7.5. A plain mean of all eight corners would give 4.5 after the change.
            var lut = new MultiDim(3, 2);
            for (int i = 0; i < 8; i++)
                lut[i] = V(i);
            Near(new[] { 3.5 }, lut.CalcInterpol(V(0.5, 0.5, 0.5)), 1e-9);
            lut[7] = V(15);
            Near(new[] { 7.5 }, lut.CalcInterpol(V(0.5, 0.5, 0.5)), 1e-9);

            // Every flag is set to 1, so no entry is a hole; DoFill must leave entry 7 at exactly
            // 15 (tolerance 0).
            var flags = new MultiDim(3, 2);
            for (int i = 0; i < 8; i++)
                flags[i] = V(1);
            new FillLabLut(lut, flags, null).DoFill(new ProgressItem(100));
            Near(new[] { 15.0 }, lut[7], 0);
        }

        // A saved or loaded document matches its file; a later write to the file is seen as a change outside.
        [Fact]
        public void Document_SavedOrLoadedMatchesItsFile_AWriteFromOutsideIsSeen()
        {
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(TestApp.Scratch, "core")).FullName, "doc.pcf");
            var doc = new PrintConfig { Description = "saved" };
            // Straight after saving, the document is unchanged and matches its file.
            Assert.True(doc.Save(path));
            Assert.Equal((false, false), (doc.IsChanged(), doc.HasChangedOutside));
            // Moving the file's last-write time a minute ahead is enough for HasChangedOutside to
            // report a change, though the content is untouched.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
            Assert.True(doc.HasChangedOutside);

            // A loaded document starts unchanged; editing a property marks it changed.
            var loaded = EdlDocument.Load(path);
            Assert.Equal((false, false), (loaded.IsChanged(), loaded.HasChangedOutside));
            loaded.Description = "edited";
            Assert.True(loaded.IsChanged());
        }
    }
}
