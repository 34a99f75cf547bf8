/*
 * Holds one request's id, command and data, plus an optional manual-reset signal that
 * PrepareSignal creates and Dispose closes.
 */
using System.Threading;

namespace Ixrodor.Providers.P2P {
	class Transaction : DisposableImpl {
		public int TransactionId;
		public string Command;
		public string[] RequestData;

		public EventWaitHandle Signal;

		public Transaction(int tid) {
			this.TransactionId = tid;
		}

		protected override void DisposeImpl() {
			if (Signal != null) {
				Signal.Close();
				Signal = null;
			}
		}

		public void PrepareSignal() {
			this.Signal = Chronos.CreateManualResetEvent(false);
		}
	}
}
