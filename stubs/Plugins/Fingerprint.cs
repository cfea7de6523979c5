// Stand-in for Plugin.Fingerprint: the phone's fingerprint sensor. It is unavailable until a finger
// is enrolled; a prompt waits for the user's answer or for its cancellation token.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; private set; }
        public string CancelTitle { get; set; }
        public string FallbackTitle { get; set; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static DeviceFingerprint Current { get; } = new DeviceFingerprint();
    }

    public class DeviceFingerprint
    {
        TaskCompletionSource<FingerprintAuthenticationResult> _prompt;

        public bool IsEnrolled { get; set; }

        /// <summary>The reason shown by the prompt on screen, or null.</summary>
        public string PendingPrompt { get; private set; }

        /// <summary>Raised when a prompt appears, with its reason.</summary>
        public event Action<string> PromptShown;

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(IsEnrolled);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration config, CancellationToken cancellationToken = default)
        {
            if (!IsEnrolled) return Task.FromResult(new FingerprintAuthenticationResult());
            var prompt = new TaskCompletionSource<FingerprintAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            _prompt = prompt;
            PendingPrompt = config.Reason;
            cancellationToken.Register(() => Answer(prompt, false));
            Console.WriteLine("[device] fingerprint prompt: " + config.Reason);
            PromptShown?.Invoke(config.Reason);
            return prompt.Task;
        }

        /// <summary>The user touches the sensor with an enrolled finger (true) or cancels the prompt (false).</summary>
        public void Answer(bool matched)
        {
            if (_prompt != null) Answer(_prompt, matched);
        }

        void Answer(TaskCompletionSource<FingerprintAuthenticationResult> prompt, bool matched)
        {
            if (prompt.TrySetResult(new FingerprintAuthenticationResult { Authenticated = matched }) && prompt == _prompt)
            {
                _prompt = null;
                PendingPrompt = null;
            }
        }
    }
}
