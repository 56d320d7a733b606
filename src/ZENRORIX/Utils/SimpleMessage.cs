/*
 * Pairs a MessageTypeEnum kind with an untyped payload object, both kept in public fields.
 */
using ZENRORIX.Enums;

namespace ZENRORIX.Utils
{
    public class SimpleMessage
    {
        public MessageTypeEnum tokenType;
        public object token;

        public SimpleMessage(MessageTypeEnum tokenType, object token)
        {
            this.tokenType = tokenType;
            this.token = token;
        }
    }
}
