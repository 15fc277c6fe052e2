/*
 * Builds ICC profile bytes from a color simulator. Two PCS-to-device tables are computed on
 * separate threads: B2A0 from a black-point-scaled simulator and B2A1 from the unscaled one. Each
 * comes from inverting the simulator on a Lab grid, marking entries whose round trip misses as out
 * of gamut, filling them through a Munsell-mapped simulator and optionally blurring. Intent 2 tags
 * are deep copies of intent 0, and A2B tables sample the simulators on a device grid. If
 * progress0Prep reports a cancel, no tags are added and null is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelviMex.Basic;
using WelviMex.Basic.Icc;
using MathNet.Numerics.LinearAlgebra;
using System.IO;

namespace WelviMex.ProfilerBasic
{
	public class GenIccProfile
	{
		List<GamutElement> gamutElements;
		/// <summary>
		/// Fraction of gamut-grid entries counted as exact by GamutToList; it stays 1 until a
		/// profile has been generated.
		/// </summary>
		double gamutVolume = 1;

		/// <summary>
		/// Grid points per axis for the RGB A2B tables and for all B2A tables; 33 points give 33^3
		/// = 35937 entries.
		/// </summary>
		int nClutPoints = 33;

		public ProgressItem progress0Prep = new ProgressItem(5);
		public ProgressItem progress1Prep = new ProgressItem(5); 
		public ProgressItem progress0InG = new ProgressItem(10); 
		public ProgressItem progress1InG = new ProgressItem(10); 
		public ProgressItem progress0GM = new ProgressItem (30); 
		public ProgressItem progress1GM = new ProgressItem (30); 
		public ProgressItem progress0Post = new ProgressItem (2); 
		public ProgressItem progress1Post = new ProgressItem (2); 

		public List<GamutElement> GamutElements {
			get {
				return this.gamutElements;
			}
		}

		public double GamutVolume {
			get {
				return this.gamutVolume;
			}
			set {
				this.gamutVolume = value;
			}
		}

		/// <summary>
		/// Share of B2A0 grid points whose inverse had fQuant below 0.1, relative to the CLUT
		/// length of the intent-1 gamut tag.
		/// </summary>
		double dB2A0ExactVolume;
		public double GamutB2A0ExactVolume {
			get {
				return this.dB2A0ExactVolume;
			}
		}

		/// <summary>
		/// Encodes Lab (L 0..100, a and b -128..127) as legacy 16-bit ICC Lab: L=100 gives 65280,
		/// a=0 gives 32768 and a=127 gives 65280. Results are clamped to 0..65535, so a=-128 gives
		/// 0.
		/// </summary>
		static Vector ScaleLab01To16BitLegacy (Vector lab)
		{
			Vector scaledLab = new Vector (3)
			{
				[0] = lab[0] * 65280 / 100,
				[1] = (lab[1] + 128) * 32768/128,
				[2] = (lab[2] + 128) * 32768/128
			};
			HeMe.Bound (scaledLab, 0, 65535);
			return scaledLab;
		}

		/// <summary>
		/// Samples the simulator's Lab output on a device grid and stores it as a Lut16 with
		/// identity input and output curves.
		/// </summary>
		private IccTagLut16 CreateA2BTag (IccFormat.icTagSignature sig, IColorSim sim)
		{
			var tagA2B = new IccTagLut16 (sig);
			if (MySettings.isCMYK)
			{
				MultiDim cmykToLabLut = new MultiDim (4, 2);
				cmykToLabLut [new int[] { 0, 0, 0, 0 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (1, 1, 1)));
				cmykToLabLut [new int[] { 1, 0, 0, 0 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 1, 1)));
				cmykToLabLut [new int[] { 0, 1, 0, 0 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (1, 0, 1)));
				cmykToLabLut [new int[] { 1, 1, 0, 0 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 1)));
				cmykToLabLut [new int[] { 0, 0, 1, 0 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (1, 1, 0)));
				cmykToLabLut [new int[] { 1, 0, 1, 0 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 1, 0)));
				cmykToLabLut [new int[] { 0, 1, 1, 0 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (1, 0, 0)));
				cmykToLabLut [new int[] { 1, 1, 1, 0 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 0)));

				cmykToLabLut [new int[] { 0, 0, 0, 1 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 0)));
				cmykToLabLut [new int[] { 1, 0, 0, 1 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 0)));
				cmykToLabLut [new int[] { 0, 1, 0, 1 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 0)));
				cmykToLabLut [new int[] { 1, 1, 0, 1 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 0)));
				cmykToLabLut [new int[] { 0, 0, 1, 1 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 0)));
				cmykToLabLut [new int[] { 1, 0, 1, 1 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 0)));
				cmykToLabLut [new int[] { 0, 1, 1, 1 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 0)));
				cmykToLabLut [new int[] { 1, 1, 1, 1 }] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (HeMe.NewVect3 (0, 0, 0)));

				tagA2B.ClutPoints = 2;
				tagA2B.Clut = cmykToLabLut.CopyLutToUshortArray ();
				tagA2B.InputTables = IccTagLut16.GenDefaultTable (cmykToLabLut.InputDim);
				tagA2B.OutputTables = IccTagLut16.GenDefaultTable (cmykToLabLut.Lut [0].Length);
			}
			else
			{
				// The index walks all nClutPoints^3 nodes and is divided by nClutPoints-1, so with
				// 33 points index 16 samples 0.5 and index 32 samples 1.
				MultiDim a2b = new MultiDim (3, nClutPoints);
				int[] index = new int[3];
				Vector vect = new Vector (3);
				do
				{
					vect = HeMe.CreateVectFromArray (index) / (nClutPoints - 1);
					a2b [index] = ScaleLab01To16BitLegacy(sim.SimulateLabAt (vect));
				} while(a2b.IncrementIndex (index));
				tagA2B.ClutPoints = (byte)nClutPoints;
				tagA2B.Clut = a2b.CopyLutToUshortArray ();
				tagA2B.InputTables = IccTagLut16.GenDefaultTable (a2b.InputDim);
				tagA2B.OutputTables = IccTagLut16.GenDefaultTable (a2b.Lut [0].Length);
			}
			return tagA2B;
		}


		/// <summary>
		/// Holds everything for one PCS-to-device table so that DoCalc can serve as a thread start
		/// method. Results are written into the tagB2A and tagGamut objects passed in, which the
		/// caller reads after the thread has finished.
		/// </summary>
		private class CreateB2ATag
		{
			IccTagLut16 tagB2A;
			IccTagLut8 tagGamut;
			IColorSim sim;
			int nClutPoints;
			bool bIsPerceptual;

			ProgressItem progressPrep;
			ProgressItem progressInGamut;
			ProgressItem progressGM;
			ProgressItem progressPost;

			/// <summary>
			/// Counted in DoCalc for grid points whose inverse search returned fQuant below 0.1.
			/// </summary>
			internal int nExactElements = 0;

			public CreateB2ATag (IccTagLut16 tagB2A, IccTagLut8 tagGamut, IColorSim sim, int nClutPoints, bool bIsPerceptual, 
				ProgressItem prep, ProgressItem inGamut, ProgressItem GM, ProgressItem post)
			{
				this.tagB2A = tagB2A;
				this.tagGamut = tagGamut;
				this.sim = sim;
				this.bIsPerceptual = bIsPerceptual;

				this.nClutPoints = nClutPoints;

				this.progressPrep = prep;
				this.progressInGamut = inGamut;
				this.progressGM = GM;
				this.progressPost = post;
			}

			/// <summary>
			/// For each grid point flagged in gamut (value above 0), blends the device value toward
			/// the sRGB value of that Lab grid point, converted under a D65 white.
			/// </summary>
			internal void DoForceRGB (MultiDim pcsToDev, MultiDim gamut)
			{
				int[] index = new int[3];

				ColorCalcLab colorCalcLabD65  = new ColorCalcLab (new WhitePoint (WhitePoint.WPType.D65White).Xyz);

				do
				{
					if (gamut[index][0] > 0)
					{
						Vector labOrig = FillLabLut.CalcLabFromIndex (index, nClutPoints);
						Vector deviceOrig = sim.SimulateLabAt(pcsToDev [index]);

						Vector idealRGB = ColorCalc.XyzToSrgb (colorCalcLabD65.LabToXyz (labOrig));
						bool outside = false;

						foreach (double val in idealRGB)
						{
							if (val < 0 || val > 1)
							{
								outside = true;
								break;
							}
						}
						// idealRGB is projected and clamped into 0..1 before its Lab is computed,
						// so projectedLab is an sRGB color inside 0..1.
						HeMe.ProjectVector01 (idealRGB);
						HeMe.Bound (idealRGB, 0, 1);

						Vector projectedLab = colorCalcLabD65.XyzToLab (ColorCalc.SrgbToXYZ (idealRGB));

						double orig2Dev = (labOrig - deviceOrig).Norm ();
						double orig2Ideal = (labOrig - projectedLab).Norm ();
						double dev2Ideal = (projectedLab - deviceOrig).Norm ();

						double lerpIdealToDevice;

						// A Lab point outside sRGB is re-flagged as 128 and replaced entirely by
						// the projected sRGB value.
						if (outside)
						{
							gamut [index][0] = 128;
							lerpIdealToDevice = 1;
						}
						else
						{
							lerpIdealToDevice = orig2Dev / (dev2Ideal + orig2Ideal);
						}

						// Inside sRGB the weight is orig2Dev over the sum of the other two
						// distances, capped by orig2Dev/25. With orig2Dev=10, dev2Ideal=5 and
						// orig2Ideal=15, the ratio is 0.5 and the cap 0.4, so the result is 0.6
						// times device plus 0.4 times ideal.
						double additionalWeightOnIdealOrig = Math.Min (1, orig2Dev / 25);
						lerpIdealToDevice = outside ? 1 : Math.Min (lerpIdealToDevice, additionalWeightOnIdealOrig);
						pcsToDev [index].ScaleInplace (1 - lerpIdealToDevice);
						pcsToDev [index].AddInplace (idealRGB * lerpIdealToDevice);
					}
				} while (pcsToDev.IncrementIndex (index));
			}

			/// <summary>
			/// Sets the device value to zero at the grid point for Lab (0,0,0) and at its neighbors
			/// one step either way in a and b: 9 entries, all with the same L index.
			/// </summary>
			private void ForceLabZeroToZero(MultiDim pcsToDev)
			{
				const int oneVectLength = 3;
				const int maxInt = oneVectLength - 1;
				int[] zeroIndex = FillLabLut.QuantizeLabToIndex (new Vector (oneVectLength, 0), nClutPoints);
				int[] modifyIndex = new int[oneVectLength];
				modifyIndex [1] = -1;
				while (modifyIndex [1] < maxInt)
				{
					modifyIndex [2] = -1;
					while (modifyIndex [2] < maxInt)
					{
						pcsToDev [HeMe.Add(zeroIndex, modifyIndex)] = new Vector(oneVectLength, 0);
						modifyIndex [2]++;
					}
					modifyIndex[1]++;
				}
			}

			/// <summary>
			/// Inverts the simulator at every Lab grid node, builds the gamut mask, fills and
			/// post-processes the grid, then writes both tags.
			/// </summary>
			internal void DoCalc ()
			{
				IInvertSim invSimulator = new InvertSimDirect (sim, nClutPoints, progressPrep);
				MultiDim pcsToDev = new MultiDim (3, nClutPoints);
				MultiDim gamut = new MultiDim (3, nClutPoints);
				progressInGamut.Maximum = pcsToDev.CalcLutLength ();
				int[] index = new int[3];

				int nLutLength = pcsToDev.CalcLutLength ();
				for (int i = 0; i < nLutLength; i++)
				{
					// Each linear entry is turned back into a 3-D index, then into the Lab value
					// at that grid node.
					index = pcsToDev.CalcMDimIndex (i);
					Vector labOld = FillLabLut.CalcLabFromIndex (index, nClutPoints);
					Vector dev;
					double fQuant = invSimulator.FindInverse (labOld, out dev);
					// The found device value is simulated again and compared with the target. The
					// L difference is stretched by 255/100 before the norm, so L spans 255 like a
					// and b.
					Vector newLab = sim.SimulateLabAt (dev);
					Vector distVector = newLab-labOld;

					distVector[0] *= 255.0/100;

					double distNorm = distVector.Norm ();
					// The exact count is independent of the in-gamut decision below.
					if (fQuant < 0.1)
					{
						nExactElements++;
					}

					// With 33 points, 255 / nClutPoints evaluates in integer arithmetic to 7,
					// giving a threshold of 7 * 0.87 * 2 = 12.18.
					bool inGamut = distNorm < 255 / nClutPoints *0.87 * 2;

					if (!inGamut)
					{
						// Out-of-gamut entries get device (1,1,1) and gamut value 255; in-gamut
						// entries keep the inverse and get 0.
						dev = new Vector (3, 1);
					}

					pcsToDev[index] = dev;
					gamut[index] = new Vector(1, (inGamut ? 0 : 255));

					progressInGamut.Value++;
					if (progressInGamut.IsCanceled)
					{
						// Returning here leaves tagB2A and tagGamut unfilled.
						return;
					}
				}

				// The filler gets the device grid, the gamut mask and a simulator whose Lab
				// outputs pass through the Munsell table, and reports on progressGM.
				FillLabLut lut = new FillLabLutMunsell (pcsToDev, gamut, new MunselSim(sim, MunselSim.LoadMunsellLut ()));
				lut.DoFill (progressGM);
				// Only the perceptual RGB table forces the Lab-zero neighborhood to device zero.
				// This runs after DoFill and before the optional blur.
				if (bIsPerceptual && !MySettings.isCMYK)
				{
					ForceLabZeroToZero (pcsToDev);
				}
				if (MySettings.blurWeightNeighbor > 0)
				{
					lut.DoBlur3d (progressPost);
				}

				if (progressPost.IsCanceled)
				{
					return;
				}

				// post-process: separate to CMYK if needed, *65535, clamp at 0..65535
				for (int i = 0; i < pcsToDev.CalcLutLength (); i++)
				{
					if(MySettings.isCMYK)
						pcsToDev.Lut[i] = ColorSeparator.CalcCMYK(pcsToDev.Lut[i]);
					// Device values in 0..1 become 16-bit CLUT values, and anything outside that
					// range is clamped.
					pcsToDev.Lut [i] *= 65535;
					HeMe.Bound (pcsToDev.Lut [i], 0, 65535);
				}

				tagB2A.ClutPoints = (byte)nClutPoints;
				tagB2A.Clut = pcsToDev.CopyLutToUshortArray ();
				tagB2A.InputTables = new ushort[][]
				{ new ushort[256], new ushort[256], new ushort[256] };

				// Channels 1 and 2 map i to i*257, so 255 gives 65535. Channel 0 maps i to
				// i*65535/254, reaching 65535 at 254 and clamped there at 255.
				for (int i = 0; i < 256; i++)
				{
					tagB2A.InputTables [0] [i] = (ushort)Math.Min (65535, Math.Round (i * 65535.0/254));
					tagB2A.InputTables [1] [i] = (ushort)(i * 257);
					tagB2A.InputTables [2] [i] = (ushort)(i * 257);
				}
				tagB2A.OutputTables = IccTagLut16.GenDefaultTable (pcsToDev.Lut [0].Length);

				// With a null tagGamut only the B2A tag is filled. Gamut entries are 8-bit: 0 in
				// gamut, 255 out.
				if (tagGamut != null)
				{
					tagGamut.ClutPoints = (byte)nClutPoints;
					tagGamut.Clut = gamut.CopyLutToByteArray ();
					tagGamut.InputTables = IccTagLut8.GenDefaultTable (gamut.InputDim);
					tagGamut.OutputTables = IccTagLut8.GenDefaultTable (1);
				}
			}
		}

		/// <summary>
		/// Blocks until both B2A threads finish, calling uiCallback meanwhile, and returns the
		/// profile bytes or null.
		/// </summary>
		public byte[] GenIccProfileBytes(IColorSim simObject, Action uiCallback, string fileName)
		{
			IccProfile generatedProfile = new IccProfile ();
			if (MySettings.isCMYK)
			{
				generatedProfile.DevColorSpace = IccFormat.icColorSpaceSignature.icSigCmykData;
			}
			else
			{
				generatedProfile.DevColorSpace = IccFormat.icColorSpaceSignature.icSigRgbData;
			}
			generatedProfile.Init ();

			IccTagXYZ tag0 = new IccTagXYZ (IccFormat.icTagSignature.icSigMediaWhitePointTag);
			// Media white is the simulated XYZ of device (1,1,1).
			tag0.Xyz = simObject.SimulateXYZAt (new Vector (3, 1));
			generatedProfile.AddTag (tag0);

			IccTagDesc tag1 = new IccTagDesc (IccFormat.icTagSignature.icSigProfileDescriptionTag);
			// The description is the file name without directory or extension.
			tag1.Text = System.IO.Path.GetFileNameWithoutExtension (fileName);
			generatedProfile.AddTag (tag1);

			IccTagText tagCopyright = new IccTagText(IccFormat.icTagSignature.icSigCopyrightTag);
			tagCopyright.Text = "welviMex"+DateTime.Today;
			generatedProfile.AddTag (tagCopyright);

			IccTagLut16 tagB2A0 = new IccTagLut16 (IccFormat.icTagSignature.icSigBToA0Tag);
			IccTagLut8 tagGamut = new IccTagLut8 (IccFormat.icTagSignature.icSigGamutTag);

			IColorSim toUseSim;

			// Scaling is fixed here, so toUseSim is always a BPScaleLinXYZSim over simObject.
			MySettings.PerceptScaling Scaling = MySettings.PerceptScaling.LinearYScaling;

			switch (Scaling)
			{
			case MySettings.PerceptScaling.LinearLScaling:
					toUseSim = new BPScaleLinLSim (simObject);
				break;
			case MySettings.PerceptScaling.LinearYScaling:
					toUseSim = new BPScaleLinXYZSim (simObject);
				break;
				default:
					toUseSim = simObject;
					break;
			}

			// Intent 0 uses the black-point-scaled simulator and is marked perceptual; intent 1
			// uses simObject unscaled and is not.
			CreateB2ATag gen0Calc = new CreateB2ATag (tagB2A0, tagGamut, toUseSim, nClutPoints, true,progress0Prep, progress0InG, progress0GM, progress0Post);
			System.Threading.Thread gen0Thread = new Thread (gen0Calc.DoCalc);
			gen0Thread.Start ();

			IccTagLut16 tagB2A1 = new IccTagLut16 (IccFormat.icTagSignature.icSigBToA1Tag);
			IccTagLut8 tagGamut1= new IccTagLut8 (IccFormat.icTagSignature.icSigGamutTag);

			Thread gen1Thread = new Thread (new CreateB2ATag (tagB2A1, tagGamut1, simObject, nClutPoints, false, progress1Prep, progress1InG, progress1GM, progress1Post).DoCalc);
			gen1Thread.Start ();

			// The loop has no wait between calls, so uiCallback runs back to back until neither
			// thread is alive.
			do
			{
				uiCallback.Invoke();
			} while (gen0Thread.IsAlive || gen1Thread.IsAlive);

			byte[] result = null;

			// Only progress0Prep is checked for a cancel here.
			if (!progress0Prep.IsCanceled)
			{
				// B2A2 is a deep copy of B2A0 with its signature changed, so the two tags are
				// separate objects.
				IccTagLut16 tagB2A2 = (IccTagLut16)HeMe.DeepObjectCopy (tagB2A0);
				tagB2A2.SigTagName = IccFormat.icTagSignature.icSigBToA2Tag;

				generatedProfile.AddTag (tagB2A0);
				generatedProfile.AddTag (tagB2A1);
				generatedProfile.AddTag (tagB2A2);

				int nExactGamut;
				// Gamut data come from the intent-1 gamut tag paired with the intent-0 table. The
				// gamut tag filled by the intent-0 run is not added to the profile.
				gamutElements = IccTag.GamutToList (tagGamut1, tagB2A0, out nExactGamut);
				gamutVolume = (double)nExactGamut / (double)tagGamut1.Clut.Count ();

				generatedProfile.AddTag (tagGamut1);

				dB2A0ExactVolume = (double)gen0Calc.nExactElements / (double)tagGamut1.Clut.Count ();

				IccTagLut16 tagA2B0 = CreateA2BTag (IccFormat.icTagSignature.icSigAToB0Tag, toUseSim);
				// A2B1 is built with the A2B0 signature and renamed afterwards. It samples the
				// unscaled simObject, while A2B0 samples toUseSim.
				IccTagLut16 tagA2B1 = CreateA2BTag (IccFormat.icTagSignature.icSigAToB0Tag, simObject);
				tagA2B1.SigTagName = IccFormat.icTagSignature.icSigAToB1Tag;
				IccTagLut16 tagA2B2 = (IccTagLut16)HeMe.DeepObjectCopy (tagA2B0);
				tagA2B2.SigTagName = IccFormat.icTagSignature.icSigAToB2Tag;

				generatedProfile.AddTag (tagA2B0);
				generatedProfile.AddTag (tagA2B1);
				generatedProfile.AddTag (tagA2B2);

				result = generatedProfile.GenProfileBytes ();
			}
			return result;
		}

	}
}
