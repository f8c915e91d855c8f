/*
 * Runs an action and retries it after each failure with a fixed pause, rethrowing the last
 * exception once the retries are used up.
 */
using System;

namespace PriroRo.Organizer
{
    public static class RetryUtility
    {
        public static void RetryAction(Action action, int numRetries, int retryTimeoutInSeconds)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            // With numRetries 2 there are up to three attempts: the first two failures sleep and
            // retry, and the third rethrows. Zero or a negative value rethrows on the first
            // failure.
            do
            {
                try
                {
                    action();
                    return;
                }
                catch
                {
                    if (numRetries <= 0)
                        throw; // Avoid silent failure

                    System.Threading.Thread.Sleep(retryTimeoutInSeconds*1000); // Wait to retry the operation
                }
            } while (numRetries-- > 0);
        }
    }
}
