using System;

namespace MathNet.Numerics.Transformations
{
    /// <summary>
    /// Enumerator to indicate symmetry in the transform definition
    /// </summary>
    [Flags]
    enum TransformationConvention
    {
        /// <summary>
        /// Default = No flags set
        /// </summary>
        Default = 0,

        /// <summary>
        /// Asymmetric scale factors; the Forward transform is scaled by 1/N
        /// </summary>
        AsymmetricScaling = 0x01,

        /// <summary>
        /// The sign of the exponent in the Forward transformation equation is 
        /// negative.
        /// </summary>
        InverseExponent = 0x02,

        /// <summary>
        /// No normalization value present in either equation.
        /// </summary>
        NoScaling = 0x04,

        /// <summary>
        /// System symmetric in exponent and normalization as in Matlab
        /// Forward and Inverse transformations have 1/sqrt  N normalization 
        /// Forward DFT has e(-j2pi) ,inverse DFT has ej2pi exponent
        /// </summary>
        Matlab = AsymmetricScaling,

        /// <summary>
        /// System symmetric in exponent but not in normalization as in Numerical Recipes in C.
        /// Forward DFT transform has no N normalization 
        /// Backward DFT transform has 1/N normalization
        /// Forward DFT has ej2pi exponent, inverse DFT has e(-j2pi) exponent
        /// </summary>
        NumericalRecipes = InverseExponent | NoScaling,
    }
}
