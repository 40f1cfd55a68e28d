/*
 * Takes one URI-style argument such as "tel:+4912345", uses the text before the first colon to
 * choose a phone or instant-message conversation, URL-decodes the rest, and starts the
 * conversation through UCOfficeIntegration cast to IMessengerAdvanced with that text as its sole
 * participant. The return value is 1 for no argument, 2 if decoding or starting the conversation
 * throws, and 0 otherwise.
 */
using System;
using System.Web;
using pelvovo.OfficeIntegration;

namespace myPBXDial
{
    public class myPBXDial
    {
        public static string[] handlers = { "im", "sip", "tel", "sips", "phone"};
        public const string handlerTel = "tel";
        public const string handlerIm = "im";
        public const string handlerSip = "sip";
        public const string handlerSips = "sips";
        public const string handlerPhone = "phone";

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return 1;
            }

            CONVERSATION_TYPE conversationType = CONVERSATION_TYPE.PHONE;
            string parameter = "";

            // check for schemepart
            string commandLine = args[0];
            // The limit of 2 keeps later colons in the parameter, so "sip:user@host:5060" gives
            // "sip" and "user@host:5060"; empty entries are dropped, so ":123" yields a single
            // part and the whole argument becomes the parameter.
            string[] parts = commandLine.Split(new char[] {':'},2,StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                parameter = args[0];
            }
            else
            {
                // Matching is case-sensitive, so "SIP" or any unknown scheme keeps the PHONE
                // default while its prefix is still removed.
                switch (parts[0])
                {
                    case (handlerSip):
                    case (handlerSips):
                    case (handlerTel):
                    case (handlerPhone):
                        conversationType = CONVERSATION_TYPE.PHONE;
                        break;
                    case (handlerIm):
                        conversationType = CONVERSATION_TYPE.IM;
                        break;
                    default:
                        break;
                }
                parameter = parts[1];
            }

            try
            {
                // keep a literal '+' when url-decoding
                parameter = HttpUtility.UrlDecode(parameter.Replace("+", "%2B"));
                UCOfficeIntegration manager = new UCOfficeIntegration();
                IMessengerAdvanced iMa = (IMessengerAdvanced)manager;
                object[] participants = new object[1];
                participants[0] = parameter;

                iMa.StartConversation(conversationType, participants, null, null, null, null);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return 2;
            }
            return 0;
        }
    }
}
