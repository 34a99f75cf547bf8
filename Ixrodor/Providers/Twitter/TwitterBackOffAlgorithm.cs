using System.Linq;

namespace Ixrodor.Providers.Twitter {
    /// <summary>
    /// Twitter API notifies limitations of polling frequency by:
    ///     http://dev.twitter.com/pages/streaming_api_concepts#backoff
    /// 
    /// There exist 2 kinds of backoff algorithms:
    ///     - TCP/IP level errors: linear backoff
    ///     - HTTP level errors: exponential backoff
    /// 
    /// /!\ NO SPECIFIC ALGORITHM /!\
    /// 
    ///     \--- NEED TO BE ADJUSTED BY EXPERIENCES,
    ///     \--- looking for the best minimum value to prevent from 420 Enhance Your Calm and NetworkError
    /// 
    /// </summary>
    public class TwitterBackOffAlgorithm {
        /// <summary>
        /// All times are in milliseconds.
        /// </summary>
        private readonly int initialWait;
        private readonly int maximumWait;
        private readonly int exponential;
        private readonly int linear;
        private int current;
        private int chain;

        #region Create

        public static TwitterBackOffAlgorithm CreateForNetworkError() {
            return new TwitterBackOffAlgorithm(
                250, // 250ms, by spec, 250 x (n^2)
                16000, // 16s, by spec, 16s
                1, // N/A
                250 // by logic, pretty linearly
            );
        }
        public static TwitterBackOffAlgorithm CreateForHttpError() {
            return new TwitterBackOffAlgorithm(
                10000, // 10s, by spec, 5s * (2^n)
                240000, // 240s, by spec, 320s
                2, // by spec, exponential
                0 // N/A
            );
        }

        #endregion

        private TwitterBackOffAlgorithm(int initialWait, int maximumWait, int exponential, int linear) {
            this.initialWait = initialWait;
            this.maximumWait = maximumWait;
            this.exponential = exponential;
            this.linear = linear;
        }

        #region Properties
        
        public int CurrentWait {
            get { return current; }
        }
        public int ChainCount {
            get { return chain; }
        }

        #endregion

        #region RespondXXX

        /// <summary>
        /// Resets both counters, so the next error starts again from initialWait.
        /// </summary>
        public void RespondSuccess() {
            current = 0;
            chain = 0;
        }

        /// <summary>
        /// Returns the wait in milliseconds after counting one more error. Network errors run 250,
        /// 500, 750 … up to 16000, adding 250 each time. HTTP errors run 10000, 20000, 40000 … up
        /// to 240000, doubling each time.
        /// </summary>
        public int RespondError() {
            chain += 1;

            // 初回はinitialWaitで始める
            if (current == 0)
                return current = initialWait;

            // 予め設定した最大値を超えているなら、最大値でストップ
            if (current >= maximumWait)
                return current;

            // exponential加えるのは失敗したものだけ(再接続時には加えないため)
            current *= exponential;

            // linear加えることも、失敗したものだけ
            current += linear;

            // 最大値を超えたなら、最大値として指示
            if (current > maximumWait)
                current = maximumWait;

            return current;
        }

        #endregion
    }
}
