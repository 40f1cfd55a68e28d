// Stand-in for the myPBX client's Office integration API, a host these machines lack:
// StartConversation prints the conversation type and each participant on one line.
using System;

namespace pelvovo.OfficeIntegration
{
    public enum CONVERSATION_TYPE { PHONE, IM }

    public interface IMessengerAdvanced
    {
        void StartConversation(CONVERSATION_TYPE conversationType, object participants, object hwnd, object title, object count, object data);
    }

    public class UCOfficeIntegration : IMessengerAdvanced
    {
        public void StartConversation(CONVERSATION_TYPE conversationType, object participants, object hwnd, object title, object count, object data)
        {
            Console.WriteLine(conversationType + " " + string.Join(" ", (object[])participants));
        }
    }
}
