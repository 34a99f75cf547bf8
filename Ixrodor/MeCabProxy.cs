/*
 * Wraps the native MeCab tagger to judge whether a new comment is similar to text already on a
 * canvas. The UseMeCab preference is read once, at construction. When it is off, the proxy is a
 * stub: no native handle is created and Condense always returns false. Analyze keeps the surface
 * form of each token whose first part-of-speech field is 名詞 or 動詞. Condense measures how many of
 * those token characters appear in each canvas string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Ixrodor.Frontend.Views.OverlayGdi.LiveDesigners;

namespace Ixrodor
{
	class MeCabProxy : DisposableImpl
	{
		/// <summary>
		/// A percentage that Condense compares against.
		/// </summary>
		const int SIMILARITY_THRESHOLD = 75;

		bool stub;

		[DllImport("libmecab.dll", ExactSpelling = true, CharSet = CharSet.Ansi)]
		static extern IntPtr mecab_new2(string arg);
		// The answer is MeCab's own buffer: read with Marshal.PtrToStringAnsi, never freed here.
		[DllImport("libmecab.dll", ExactSpelling = true, CharSet = CharSet.Ansi)]
		static extern IntPtr mecab_sparse_tostr(IntPtr m, string str);
		[DllImport("libmecab.dll", ExactSpelling = true, CharSet = CharSet.Ansi)]
		static extern void mecab_destroy(IntPtr m);

		IntPtr mecab;

		public MeCabProxy()
		{
			this.stub = !Program.Preferences.LiveWindowPref.UseMeCab;

			if (!this.stub) {
				// MeCab's default output is parsed by Analyze as tab-separated lines with a
				// comma-separated part of speech in the second field.
				this.mecab = mecab_new2("");
			}
		}

		/// <summary>
		/// DisposeImpl calls GC.SuppressFinalize, so after an explicit Dispose this finalizer does
		/// not run.
		/// </summary>
		~MeCabProxy()
		{
			this.Dispose();
		}

		protected override void DisposeImpl()
		{
			if (!this.stub) {
				mecab_destroy(mecab);
			}
			this.mecab = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		static bool IsInterestedCategory(string[] cat)
		{
			switch (cat[0]) {
			case "名詞":
				return true;
			case "動詞":
				return true;
			}
			return false;
		}

		/// <summary>
		/// Collapses runs of a repeated character: "aaab" becomes "ab" and "aabba" becomes "aba".
		/// Strings of zero or one character are returned as they are.
		/// </summary>
		static string PreprocessToken(string s)
		{
			if (s.Length == 0) {
				return s;
			}
			else if (s.Length == 1) {
				return s;
			}

			var x = new StringBuilder();

			x.Append(s[0]);
			for (int i = 1; i < s.Length; i++) {
				if (s[i]!=s[i-1]) {
					x.Append(s[i]);
				}
			}

			return x.ToString();
		}

		string[] Analyze(string text)
		{
			if (this.stub) {
				return null;
			}
			string ret;
			// The lock serializes use of the single native tagger. The text is copied into a
			// managed string before the lock is released.
			lock (this) {
				ret = Marshal.PtrToStringAnsi(mecab_sparse_tostr(mecab, text));
			}
			string[] lines = ret.Split('\r', '\n');
			// Lines without a tab, such as blank lines, are dropped, and so are those whose first
			// part-of-speech field is not of interest.
			return lines.Select(e => e.Split('\t')).Where(e => e.Length > 1).Where(
				e => IsInterestedCategory(e[1].Split(','))).Select(
					e => e[0]).ToArray();
		}

		/// <summary>
		/// Whether text is like one of the comments on the canvas.
		/// </summary>
		public bool Condense(string text, DynamicCanvas canvas)
		{
			if (this.stub) {
				return false;
			}

			var tokens = this.Analyze(PreprocessToken(text));

			foreach (var x in canvas.ToStringList()) {
				var len = 0;
				var sum = 0;

				foreach (var s in tokens) {
					len += s.Length;
					for (int i = 0; i < s.Length; i++) {
						if (x.Contains(s[i])) {
							++sum;
						}
					}
				}

				// Integer percentage: 8 token characters with 6 found gives 600/8 = 75, which
				// returns true; 5 found gives 62, and the next canvas string is tried. When len is
				// 0, the first canvas string already returns true.
				if (len == 0 || (100 * sum / len >= SIMILARITY_THRESHOLD)) {
					return true;
				}
			}

			return false;
		}
	}
}
