/*
 * Static helpers around MathNet's RealFourierTransformation: forward and backward real transforms,
 * magnitude spectra, conversion of a magnitude spectrum to decibels, and a drive-to-position
 * frequency response. Each method creates its own transformation object, so no state is shared
 * between calls. Any exception from a MathNet call is rethrown as a ScannerException with the
 * MathNetCallFailed id, whose log text BuildLogMsgs registers. GetFreqResp is the composite path:
 * it windows and zero-pads two signals, calls FFTAmpPhase for the per-bin amplitude ratio and
 * phase difference, builds the frequency axis, and then runs IFFT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.Transformations;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public static class FFT
    {
        //===
        // LogSpectrum()
        //        convert magnitude spectrum to db
        //===
        public static double[] LogSpectrum(double[] MagSpectrum)
        {
            // y is the number of magnitude bins and serves both as the loop bound and as the
            // normalisation length.
            int y = MagSpectrum.Length;
            Double[] ys = new Double[y];
            for (int a = 0; a < y; a++)
            {
                if (MagSpectrum[a] == 0)
                {
                    ys[a] = -160;       // should be -infinity - set to a negative number
                }
                else
                {
                    // The magnitude is divided by 2*sqrt(y) before conversion, e.g. y=4 and
                    // magnitude 4 gives 4/(2*2)=1, which is 0 dB; magnitude 40 gives 20 dB.
                    ys[a] = 20 * Math.Log10(MagSpectrum[a] / (2 * Math.Sqrt(y)));      // original double sided spec		
                }
            }
            return ys;
        }

        //===
        //PowerSpectrum()       
        //===
        public static double[] PowerSpectrum(double[] signal)
        {
            int N = signal.Length;

            RealFourierTransformation fourier = new RealFourierTransformation();

            double[] re = new double[N];
            double[] im = new double[N];
            // Only half the transform length is returned, and odd lengths truncate, e.g. N=7
            // yields 3 values.
            double[] abs1 = new double[(N / 2)];

            try
            {
                fourier.TransformForward(signal, out re, out im);

                for (int i = 0; i < (N / 2); i++)
                {
                    // This overload takes its magnitudes from the upper half of the transform
                    // output, bins N/2 through N-1, so abs1[0] comes from bin N/2.
                    abs1[i] = Math.Sqrt(Math.Pow(re[i + (N / 2)], 2) + Math.Pow(im[i + (N / 2)], 2));
                }
            }
            catch (Exception ex)
            {
                // The MathNet exception is kept as the inner exception so its details reach the
                // log.
                throw new ScannerException((int)LogMsg.ErrId.MathNetCallFailed, ex);
            }

            return abs1;
        }

        /// <summary>
        /// Plain forward transform with the default convention, unlike FFTfw, which sets
        /// AsymmetricScaling; outputr and outputi receive the real and imaginary parts.
        /// </summary>
        public static void FFT1(double[] signal, out double[] outputr, out double[] outputi)
        {
            int N = signal.Length;
            RealFourierTransformation fourier = new RealFourierTransformation();  // create object
            try
            {
                fourier.TransformForward(signal, out outputr, out outputi);
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.MathNetCallFailed, ex);
            }
        }

        /// <summary>
        /// Backward transform with the default convention, the counterpart of FFT1; the two arrays
        /// are read as the real and imaginary parts of a spectrum.
        /// </summary>
        public static void IFFT(double[] outputr, double[] outputi, out double[] signal)
        {
            int N = outputr.Length;
            RealFourierTransformation fourier = new RealFourierTransformation();  // create object
            try
            {
                fourier.TransformBackward(outputr, outputi, out signal);
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.MathNetCallFailed, ex);
            }

        }

        //===
        //PowerSpectrum()       
        //===
        public static double[] PowerSpectrum(double[] signal, double sampleRate, out double[] f)
        {
            // Unlike the one-argument overload, magnitudes come from the lower half, bins 0
            // through N/2-1, and each one is paired with its frequency in f.
            int N = signal.Length;

            RealFourierTransformation fourier = new RealFourierTransformation();

            double[] re = new double[N];
            double[] im = new double[N];
            double[] abs1 = new double[N / 2];
            // f has the same length as the returned array, so f[i] is the frequency of abs1[i];
            // N=8 gives 4 entries in each.
            f = new double[N / 2];

            try
            {
                fourier.TransformForward(signal, out re, out im);

                // GenerateFrequencyScale gives a frequency per bin for this sampleRate and length;
                // only its first N/2 entries are copied into f.
                double[] fs = fourier.GenerateFrequencyScale(sampleRate, N);

                for (int i = 0; i < N / 2; i++)
                {
                    abs1[i] = System.Math.Sqrt(System.Math.Pow(re[i], 2) + System.Math.Pow(im[i], 2));
                    f[i] = fs[i];
                }
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.MathNetCallFailed, ex);
            }

            return abs1;
        }


        /// <summary>
        /// FFT Backward
        ///    uses the MathNet.Numerics.RealFourierTransformation class.
        ///  
        /// </summary>
        /// <param name="inputr">real part of the spectrum</param>
        /// <param name="inputi">imaginary part of the spectrum</param>
        /// <param name="data2">output passed by the caller</param>
        /// <returns>unused</returns>
        /// <example>This sample shows how to call the FFT function.
        /// <code>
        /// UtilLib.FFT.FFTbw(inputr, inputi, out data2);
        /// </code>
        /// </example>

			public static int FFTbw( double[] inputr, double[] inputi, out double[] data2) 
			{
                int N = inputr.Length;

                RealFourierTransformation fourierBw = new RealFourierTransformation();  // create object
                // FFTbw and FFTfw are the only methods here that set AsymmetricScaling, so they
                // should be used together rather than mixed with FFT1 or IFFT.
                fourierBw.Convention = MathNet.Numerics.Transformations.TransformationConvention.AsymmetricScaling;

                try
                {
                    fourierBw.TransformBackward(inputr, inputi, out data2);
                    // The return value is always 1, because every failure leaves through the throw
                    // below.
                    return 1;
                }
                catch(Exception ex)
                {
                    throw new ScannerException((int)LogMsg.ErrId.MathNetCallFailed, ex);
                }

  			}
    
            /// <summary>
            /// FFT Forward
            ///    uses the MathNet.Numerics.RealFourierTransformation class.
            /// </summary>
            /// <param name="signal">input data</param>
            /// <param name="outputr">real part of the spectrum</param>
            /// <param name="outputi">imaginary part of the spectrum</param>
            /// <returns>unused</returns>
            /// <example>This sample shows how to call the FFT function.
            /// <code>
            /// UtilLib.FFT.FFTfw(signal, out outputr, out outputi);
            /// </code>
            /// </example>
			public static int FFTfw( double[] signal, out double[] outputr, out double[] outputi) 
			{
                int N = signal.Length;

                RealFourierTransformation fourierFw = new RealFourierTransformation();
                // Same convention as FFTbw, so both sides of the round trip share the same
                // scaling.
                fourierFw.Convention = MathNet.Numerics.Transformations.TransformationConvention.AsymmetricScaling;

                Double[] abs1 = new Double[N];

                try
                {
                    fourierFw.TransformForward(signal, out outputr, out outputi);
                    return 1;
                }
                catch (Exception ex)
                {
                    throw new ScannerException((int)LogMsg.ErrId.MathNetCallFailed, ex);
                }

            }


            public static void GetFreqResp(List<double> DriveSignal,
                                           List<double> PositionSignal,
                                           double SampleFreq,
                                           out double[] Freq,
                                           out double[] Amp,
                                           out double[] Phase)
            {
                // The length is fixed at 2^20 whatever the input length: shorter inputs are
                // zero-padded, and any samples beyond N are ignored.
                const int N = 1048576; // (2^20)
                //  pad to 2^20 or 1048576: for estimated sampling rate of 50Khz.  Will yield .04776Hz freq resolution-->23.395Hz max 
                double[] myDriveSignal = new double[N];
                double[] myPositionSignal = new double[N];
                double[] ampSignal = new double[N];
                double hann;

                for (int i = 0; i < myDriveSignal.Length; i++)
                {
                    if (i < DriveSignal.Count)
                    {
                        // Hann weight computed over the drive signal's own length, e.g. i=0 gives
                        // 0 and i=Count/2 gives 1. The same weight is applied to both signals.
                        hann = 0.5 - 0.5 * Math.Cos(2.0 * 3.14159 * i / (DriveSignal.Count));
                        myDriveSignal[i] = DriveSignal[i] * hann;
                        // PositionSignal must hold at least DriveSignal.Count samples; otherwise
                        // this index throws ArgumentOutOfRangeException.
                        myPositionSignal[i] = PositionSignal[i] * hann;
                    }
                    else
                    {
                        // Zero-padding beyond the measured samples, which makes the bin spacing
                        // SampleFreq/N.
                        myDriveSignal[i] = 0;
                        myPositionSignal[i] = 0;
                    }
                }

                double[] Frequencies = new double[N];
                // Position is passed as signal A and drive as signal B, so each bin's amplitude is
                // |position|/|drive| and its phase is position relative to drive.
                double[] myAmp = FFT.FFTAmpPhase(myPositionSignal, myDriveSignal, SampleFreq, out Phase);

                int sz = N;
                for (int i = 0; i < myDriveSignal.Length; i++)
                {
                    // Bin i sits at i*SampleFreq/N, e.g. i=1000 at 50000 Hz gives about 47.68 Hz.
                    Frequencies[i] = i * (SampleFreq / sz);
                    // atan2 yields roughly (-180, 180] degrees; shifting positive values down by
                    // 360 puts every phase in roughly (-360, 0].
                    if (Phase[i] > 0) Phase[i] = Phase[i] - 360;
                }

                IFFT(myAmp, Phase, out ampSignal);

                Freq = Frequencies;
                Amp = myAmp;
            }

            /// <summary>
            /// Returns the per-bin magnitude ratio of A to B and, through phase, the angle of A
            /// times the conjugate of B in degrees. Both arrays have the full transform length.
            /// </summary>
            public static double[] FFTAmpPhase(double[] signalA, double[] signalB, double sampleRate, out double[] phase)
            {
                int N = signalA.Length;

                RealFourierTransformation fourierA = new RealFourierTransformation();
                RealFourierTransformation fourierB = new RealFourierTransformation();

                double[] re1 = new double[N];
                double[] re2 = new double[N];
                double[] im1 = new double[N];
                double[] im2 = new double[N];
                double[] abs1 = new double[N];
                double[] ang1 = new double[N];

                try
                {
                    fourierA.TransformForward(signalA, out re1, out im1);
                    fourierB.TransformForward(signalB, out re2, out im2);

                    for (int i = 0; i < N; i++)
                    {
                        // Magnitude ratio |A|/|B|; a bin where B is zero gives Infinity or NaN in
                        // double arithmetic rather than an exception.
                        abs1[i] = System.Math.Sqrt((System.Math.Pow(re1[i], 2) + System.Math.Pow(im1[i], 2)) / (System.Math.Pow(re2[i], 2) + System.Math.Pow(im2[i], 2)));
                        // The two atan2 arguments are the imaginary and real parts of A·conj(B),
                        // so the result is A's phase minus B's, converted to degrees with
                        // 180/3.14159.
                        ang1[i] = System.Math.Atan2(-re1[i] * im2[i] + re2[i] * im1[i], re1[i] * re2[i] + im1[i] * im2[i]) * 180 / 3.14159;
                    }
                }
                catch (Exception ex)
                {
                    throw new ScannerException((int)LogMsg.ErrId.MathNetCallFailed, ex);
                }

                phase = ang1;
                return abs1;
            }

            //===
            //FloorToPowerOf2()
            //===
            public static int FloorToPowerOf2(int value)
            {
                return Fn.FloorToPowerOf2(value);
            }

        /// <summary>
        /// Adds the Error-level, Utilities-scope message for MathNetCallFailed to LogMsgs; every
        /// catch block in this class throws with that id.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope logScope = LogMsg.LogScope.Utilities;

            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, logScope,
                (int)LogMsg.ErrId.MathNetCallFailed,
                "MathNet call failed."));
        }

    }
}
