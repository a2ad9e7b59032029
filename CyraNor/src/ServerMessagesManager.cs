using System;
using System.Collections.Generic;
namespace CyraNor
{
    public class ServerMessagesManager
    {
        private List<Message> toTransfer;

        public ServerMessagesManager()
        {
            toTransfer = new List<Message>();
        }

        public void SetMessages(List<Message> toTransfer)
        {
            lock (this)
            {
                this.toTransfer = toTransfer;
            }
        }
        public List<Message> GetMessages()
        {
            lock (this)
            {
                // A copy is returned, so callers reading it later see no Transfer in progress.
                return new List<Message>(toTransfer);
            }
        }
        //Messages for user given as parameter are extracted and sent to this user
        //User sent us its messages so we have to store them and send them on next call
        public List<Message> Transfer(string userName, List<Message> sentByUser)
        {
            List<Message> toReturn;

            // The find, remove and append run under one lock, so a concurrent Transfer cannot
            // return the same message twice or lose one.
            lock (this)
            {
                //Which messages may be sent        
                toReturn = toTransfer.FindAll(m => m.To.Equals(userName, StringComparison.CurrentCultureIgnoreCase));
                //Remove messages that can be sent -no need to retain them
                toTransfer.RemoveAll(m => m.To.Equals(userName, StringComparison.CurrentCultureIgnoreCase));
                //Mark send messages as received
                toReturn.ForEach(delegate(Message m) { m.Status = MessageStatus.Received; });                
                // Messages sent by this user are queued after the extraction, so a user who sends
                // to themselves gets them back only on a later check-in, never in the same call.
                toTransfer.AddRange(sentByUser);
            }
            return toReturn;
        }
    }
}
