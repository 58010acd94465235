/*
 * Carries one reply between threads: one side calls Set with the content, and another blocks in
 * Get until the content arrives or the wait times out.
 */
using System;
using System.Threading;

namespace RENVILIN.eProgram.mqtt
{
    public class MessagePacket:IDisposable
    {
        public MessagePacket(string messageId=null)
        {
            if (string.IsNullOrEmpty(messageId))
            {
                messageId = Guid.NewGuid().ToString("N");
            }
            this.MessageId = messageId;
        }
        public readonly string MessageId;
        public readonly DateTime ExpireTime = DateTime.Now.AddMinutes(2);
       
        private string message;
        private ManualResetEvent waitMessage = new ManualResetEvent(false);
        public void Set(string content)
        {
            this.message = content;
            waitMessage.Set();
        }
        public string Get(int timeOut = 10)
        {
            // Waits timeOut seconds (10000 ms by default) and returns null if Set never came; once
            // set, the event stays signalled, so later calls return at once.
            waitMessage.WaitOne(timeOut* 1000);
            return message;
        }

        public void Dispose()
        {
            waitMessage.Dispose();
        }
    }
}
