/*
 * Pairs a transaction id and an optional ACCS message with a process-wide sequence number, and
 * formats all three as one dash-joined string.
 */
using DRAVEVIA.CIU.Message;
using System.Threading;

namespace DRAVEVIA.CIU.Contexts
{
    internal class QcmsTask
    {
        private static int s_id = 0;

        internal QcmsTask()
        {
            // Interlocked.Increment keeps numbers unique across threads; the first task gets 1.
            this.Id = Interlocked.Increment(ref s_id);
        }

        internal int Id { get; }

        internal string TransId { get; set; }

        internal AccsMsg AccsTask { get; set; }

        public override string ToString()
        {
            if (this.AccsTask == null)
            {
                return $"{this.Id}-{this.TransId}-Null";
            }
            else
            {
                return $"{this.Id}-{this.TransId}-{this.AccsTask.GetTransId()}";
            }
        }
    }
}
