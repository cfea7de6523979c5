using System;

namespace Garvelin.Core
{
    /// <summary>
    /// A Username, Text and RecipientName can be packed into one string joined by Delimiter.
    /// </summary>
    public class TextMessage
    {
        public const string Delimiter = "|~|";

        public string Text
        {
            get;set;
        }

        public long Id
        {
            get;set;
        }

        public string Username
        {
            get;set;
        }

        public DateTime TimeStamp
        {
            get;set;
        }

        public TextMessageType TextMessageType
        {
            get;set;
        }

        public int RecipientId
        {
            get;set;
        }

        public string RecipientName
        {
            get;set;
        }

        public bool Private
        {
            get;set;
        }

        public TextMessage(long id,string username,string text,DateTime timestamp)
		{
            Id = id;
            Username = username;
            Text = text;
            TimeStamp = timestamp;

			// always send to everybody - we'll manage display via recipient id when the message is recieved

			RecipientId = -1;
		}

		/// <summary>
		/// Text is unpacked here, e.g. "sam|~| hi |~|ops" gives Username "sam", Text "hi" and
		/// RecipientName "ops". Parts after the third are ignored. Only Text is trimmed.
		/// </summary>
		public TextMessage(long id,int userId,string text,DateTime timestamp)
        {
            Id = id;
            Text = text;
            TimeStamp = timestamp;

			// If there is no delimiter or the text is null, Text is left unchanged and the numeric
			// id becomes the name.
			if (text != null)
            {
                string[] parts = Text.Split(new string[] { Delimiter }, StringSplitOptions.None);
                if (parts.Length > 1)
                {
                    Username = parts[0];
                    Text = parts[1].Trim(); // remove and leading/trailing whitespace

					if (parts.Length > 2)
					{
						RecipientName = parts[2];
					}
                }
                else
                {
                    // ok user is == their id - must be service provider
                    Username = userId.ToString();
                }
            }
            else
            {
                // ok user is == their id - must be service provider
                Username = userId.ToString();
			}
			 
			// always send to everybody - we'll manage display via recipient id when the message is recieved

			RecipientId = -1;
		}

        /// <summary>
        /// This uses no instance state. The first comma-separated field, if it is an integer, is
        /// cast without a range check, so undefined enum values can come through. Anything else
        /// gives Message. A null message throws.
        /// </summary>
        public TextMessageType GetMessageType(string message)
        {
            TextMessageType result = TextMessageType.Message;

            string[] parts = message.Split(new char[] { ',' });

            // Split always returns at least one element, so this check always passes.
            if(parts.Length>0)
            {
                int intValue;
                if (int.TryParse(parts[0], out intValue))
                    result = (TextMessageType)intValue;
            }

            return result;
        }

        // are we acknowleding by echoing into the timeline

        public bool Promoted { get; set; }
    }
}
