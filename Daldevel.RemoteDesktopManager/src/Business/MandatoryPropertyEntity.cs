using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry field that must be filled, with its length rule. A length of 0 sets no bound.
    /// </summary>
    [Serializable]
    public class MandatoryPropertyEntity
    {
        public MandatoryProperty Property { get; set; }

        public int MinimumLength { get; set; }

        public int MaximumLength { get; set; }

        /// <summary>
        /// Which rule the length breaks: both bounds equal give ExactLength, both bounds
        /// MinMaxLength, one bound MinimumLength or MaximumLength; None when it passes.
        /// </summary>
        public MandatoryPropertyLengthResult VerifyLength(int length)
        {
            if (MinimumLength > 0 && MaximumLength > 0)
            {
                if (MinimumLength == MaximumLength)
                {
                    return length == MinimumLength ? MandatoryPropertyLengthResult.None : MandatoryPropertyLengthResult.ExactLength;
                }

                return length < MinimumLength || length > MaximumLength ? MandatoryPropertyLengthResult.MinMaxLength : MandatoryPropertyLengthResult.None;
            }

            if (MinimumLength > 0 && length < MinimumLength)
            {
                return MandatoryPropertyLengthResult.MinimumLength;
            }

            if (MaximumLength > 0 && length > MaximumLength)
            {
                return MandatoryPropertyLengthResult.MaximumLength;
            }

            return MandatoryPropertyLengthResult.None;
        }
    }

    public enum MandatoryProperty
    {
        Name,
        Host,
        UserName,
        Domain,
        Password,
        Description,
        Group,
        Keywords
    }

    public enum MandatoryPropertyLengthResult
    {
        None,
        MinimumLength,
        MaximumLength,
        MinMaxLength,
        ExactLength
    }
}
