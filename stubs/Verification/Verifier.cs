// Stand-in for the purchase verification client (not the real one): the verification server
// can't be had here, so every verification is refused, on a later frame, with an error.
using System;
using System.Collections;
using System.Collections.Generic;
using BrataRen.Framework.CoroutineController;

namespace BrataRen.Framework.Services.Verification
{
    public class VerificationError
    {
        public string type;
        public string message;
    }

    public class Receipt
    {
    }

    public class Verifier
    {
        private readonly string platform;
        private readonly CoroutineContollerImpl coroutineController;

        public Verifier(string platform, CoroutineContollerImpl coroutineController)
        {
            this.platform = platform;
            this.coroutineController = coroutineController;
        }

        public Receipt createReceiptFromDictionary(Dictionary<string, string> fields)
        {
            return new Receipt();
        }

        public string GetApiUrl()
        {
            return "https://verification.invalid/" + platform + "/verify";
        }

        public void Verify(Receipt receipt, Action<bool, VerificationError> callback, string analyticsData)
        {
            coroutineController.StartCoroutine(Refuse(callback));
        }

        private IEnumerator Refuse(Action<bool, VerificationError> callback)
        {
            yield return null;
            callback(false, new VerificationError { type = "SERVER_UNREACHABLE", message = "The verification server can't be reached" });
        }
    }

    public static class VerifierFactory
    {
        public static Verifier create(string platform, CoroutineContollerImpl coroutineController)
        {
            return new Verifier(platform, coroutineController);
        }
    }
}
