using System;

namespace PS_SDK_Net
{
    /// <summary>
    /// Thrown when a native call returns any code but PS_OK. Result holds that code.
    /// </summary>
    public class PSResultException : Exception
    {
        public PSResult Result {get; private set;}

        public PSResultException(PSResult result) : base(result.ToString())
        {
            Result = result;
        }

        internal static void GuardPSResult(int result)
        {
            if (result != (int)PSResult.PS_OK)
                throw new PSResultException((PSResult)result);
        }
    }
}
