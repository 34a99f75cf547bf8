/*
 * Wraps a native-style analyzer handle in a disposable object: the constructor obtains the handle,
 * Analyze passes text through it under a lock, and DisposeImpl releases it. Analyze keeps the
 * first tab field of each output line whose second field's first comma-separated value is 名詞 or
 * 動詞.
 */
using System;
using System.Linq;
using System.Text;

namespace Ixrodor
{
    class MecabProxy : DisposableImpl
    {
        private IntPtr mecab;

        static IntPtr mecab_new2(string arg)
        {
            return IntPtr.Zero;
        }
        static string mecab_sparse_tostr(IntPtr m, string str)
        {
            return "";
        }
        static void mecab_destroy(IntPtr m)
        {
        }

        public MecabProxy()
        {
            this.mecab = mecab_new2("");
        }
        ~MecabProxy()
        {
            this.Dispose();
        }
        protected override void DisposeImpl()
        {
            mecab_destroy(this.mecab);
            // Zeroing the field leaves no stale handle behind after release.
            this.mecab = IntPtr.Zero;
            // Once the handle is released, the finalizer is skipped for this object.
            GC.SuppressFinalize(this);
        }

        static bool IsInterestedCategory(string[] cat)
        {
            // Only the first comma field decides; any other value returns false.
            switch (cat[0])
            {
                case "名詞":
                case "動詞":
                    return true;
                default:
                    return false;
            }
        }
        static string PreprocessToken(string s)
        {
            if (s.Length == 0)
            {
                return "";
            }
            if (s.Length == 1)
            {
                return s;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(s[0]);
            // Collapses runs of repeated characters, so "aabbbc" becomes "abc", while "aba" stays
            // unchanged.
            for (int i = 1; i < s.Length; ++i)
            {
                if (s[i] != s[i - 1])
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
        string[] Analyze(string text)
        {
            string analyzed;
            // The lock serialises calls that use the shared handle.
            lock (this)
            {
                analyzed = MecabProxy.mecab_sparse_tostr(this.mecab, text);
            }
            // Lines without a tab, empty ones included, split into one field and are dropped by
            // the Length > 1 test.
            return analyzed
                .Split(new char[] { '\r', '\n', })
                .Select((e) => e.Split(new char[] { '\t', }))
                .Where((e) => e.Length > 1)
                .Where((e) => MecabProxy.IsInterestedCategory(e[1].Split(new char[] { ',', })))
                .Select((e) => e[0])
                .ToArray();
        }

        public bool Condense(RenderItem item, System.Collections.Generic.IEnumerable<RenderItem> items)
        {
            return false;
        }
    }
}
