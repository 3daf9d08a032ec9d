// Stand-in for the old MathNet.Numerics (Iridium) Fourier API that FFT.cs calls
// (RealFourierTransformation, Fn.FloorToPowerOf2). No package registry serves that API; this
// replacement keeps its names and hands the transform on to the MathNet.Numerics 5.0.0 package
// (MathNet.Numerics.IntegralTransforms.Fourier). Compiled into UtilLib (see UtilLib.csproj).
using System;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace MathNet.Numerics.Transformations
{
    /// <summary>
    /// Fourier transform of real samples; the spectrum is given as full-length real and
    /// imaginary arrays (N values each, negative frequencies in the upper half).
    /// </summary>
    internal class RealFourierTransformation
    {
        public RealFourierTransformation()
        {
            Convention = TransformationConvention.Default;
        }

        public TransformationConvention Convention { get; set; }

        public void TransformForward(double[] samples, out double[] fftReal, out double[] fftImag)
        {
            Complex[] data = new Complex[samples.Length];
            for (int i = 0; i < samples.Length; i++)
                data[i] = new Complex(samples[i], 0d);

            Fourier.Forward(data, Options());

            fftReal = new double[data.Length];
            fftImag = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                fftReal[i] = data[i].Real;
                fftImag[i] = data[i].Imaginary;
            }
        }

        public void TransformBackward(double[] fftReal, double[] fftImag, out double[] samples)
        {
            if (fftReal.Length != fftImag.Length)
                throw new ArgumentException("Real and imaginary parts must have the same length.");

            Complex[] data = new Complex[fftReal.Length];
            for (int i = 0; i < data.Length; i++)
                data[i] = new Complex(fftReal[i], fftImag[i]);

            Fourier.Inverse(data, Options());

            samples = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
                samples[i] = data[i].Real;
        }

        /// <summary>
        /// Frequency of each of the numberOfSamples bins: 0 up to the Nyquist frequency, then the
        /// negative frequencies.
        /// </summary>
        public double[] GenerateFrequencyScale(double sampleRate, int numberOfSamples)
        {
            return Fourier.FrequencyScale(numberOfSamples, sampleRate);
        }

        private FourierOptions Options()
        {
            FourierOptions options = FourierOptions.Default;
            if ((Convention & TransformationConvention.InverseExponent) != 0)
                options |= FourierOptions.InverseExponent;
            if ((Convention & TransformationConvention.AsymmetricScaling) != 0)
                options |= FourierOptions.AsymmetricScaling;
            if ((Convention & TransformationConvention.NoScaling) != 0)
                options |= FourierOptions.NoScaling;
            return options;
        }
    }
}

namespace MathNet.Numerics
{
    /// <summary>
    /// Integer helper of the old API.
    /// </summary>
    internal static class Fn
    {
        /// <summary>
        /// The largest power of two not above value (value must be positive), e.g. 1000 gives 512.
        /// </summary>
        public static int FloorToPowerOf2(int value)
        {
            if (value <= 0)
                throw new ArgumentOutOfRangeException("value", "Value must be positive.");
            int result = 1;
            while (result <= value / 2)
                result <<= 1;
            return result;
        }
    }
}
