/*
 * Small model and helper types. Message carries From, To, Status and Content together with a
 * DateTimeUTC that stores its instant as a culture-formatted string. Message serializes to
 * newline-separated text and deserializes from it, and its Id is built from the same parsed
 * timestamp. TextServices shortens text to a word boundary for previews. OnlineLog holds a raw log
 * blob and its enum keys, and hands them to StatusValuesConverter to decode the first record.
 */
using System;
using System.Linq;
using System.Text;

namespace CyraNor
{
    public class Color
    {
        public int R { get; private set; }
        public int G { get; private set; }
        public int B { get; private set; }

        public Color(int R, int G, int B)
        {
            this.R = R;
            this.G = G;
            this.B = B;
        }

        public static Color White
        {
            get
            {
                // Each read builds a new instance, so two reads are distinct objects.
                return new Color(255, 255, 255);
            }
        }

        public static Color Orange
        {
            get { return new Color(255,204,  0); }
        }
    }

    public class DeviceState
    {
        public bool KeepClearedDTCOn { get; set; }

        public DeviceState()
        {
            KeepClearedDTCOn = false;
        }

        public void Update(DeviceState updatedDeviceState)
        {            
            // Only the flag is copied; the argument must not be null.
            KeepClearedDTCOn = updatedDeviceState.KeepClearedDTCOn;            
        }
    }

    public class DecimalSeparator
    {
        public DecimalSeparatorType Type { get; private set; }

        public DecimalSeparator(DecimalSeparatorType Type)
        {
            this.Type = Type;
        }

        public string Name
        {
            get
            {
                // The resource key is "DecimalSeparatorType" plus the enum name, e.g.
                // "DecimalSeparatorTypeDot" for Dot.
                return Properties.Resources.ResourceManager.GetString(NameResourceId);
            }
        }

        public string NameResourceId
        {
            get
            {
                return "DecimalSeparatorType" + Type.ToString();
            }
        }

        public string Value
        {
            get
            {
                switch (Type)
                {
                    case DecimalSeparatorType.Dot:
                        return ".";
                    case DecimalSeparatorType.Comma:
                        return ",";
                    default:
                        // Any enum value other than Dot or Comma throws here.
                        throw new Exception("Unhandled DecimalSeparatorType");
                }
            }
        }
    }

    public class Message
    {
        public int MessageId { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Content { get; set; }

        public MessageStatus Status { get; set; }
        public DateTimeUTC DateTimeUTC{ get; set; }
        /// <summary>
        /// Integer mirror of Status; the setter casts without range checking, so any int is
        /// accepted.
        /// </summary>
        public int StatusKey
        {
            get
            {
                return (int)Status;
            }
            set
            {
                Status = (MessageStatus)value;
            }
        }

        public Message()
        {
            this.DateTimeUTC = new DateTimeUTC();
            // Every new Message, including one made by Deserialize, starts stamped with the
            // current time.
            DateTimeUTC.SetUTCDateTimeToNow();
        }

        public string Id
        {
            get
            {
                // Ticks come from the parsed string, which holds whole seconds only, so two
                // messages between the same From and To within one second get the same Id. An
                // unparseable string gives 0 ticks.
                return From + "-" + To + "-" + DateTimeUTC.GetUTCDateTime().Ticks.ToString();
            }
        }

        /// <summary>
        /// Content goes last so it may span several lines. From and To must not contain
        /// Environment.NewLine, or every later field shifts on reading.
        /// </summary>
        public string Serialize()
        {
            string res = "";
            res += From + Environment.NewLine;
            res += To + Environment.NewLine;
            res += DateTimeUTC.UTCString + Environment.NewLine;
            res += Status.ToString() + Environment.NewLine;
            res += Content;

            return res;
        }

        /// <summary>
        /// Any failure is swallowed: the fields assigned before the failing step keep their values
        /// and the rest keep their defaults. For example, input with only two lines leaves the
        /// constructor's time stamp in place and Content null.
        /// </summary>
        public static Message Deserialize(string data)
        {
            Message res = new Message();

            try{
                string[] datas = data.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                res.From = datas[0];
                res.To = datas[1];
                res.DateTimeUTC.UTCString = datas[2];
                res.Status = (MessageStatus)Enum.Parse(typeof(MessageStatus), datas[3]);
                res.Content = string.Join(Environment.NewLine, datas.ToList().GetRange(4,datas.Length - 4));
            }catch{
                // nothing do to                
            }

            return res;

        }
        
        public string DateTimeUTCToString
        {
            get
            {
                return this.DateTimeUTC.GetLocalDateTime().ToString();
            }
        }
    }

    public class DateTimeUTC
    {
        public int DateTimeUTCId { get; set; }
        /// <summary>
        /// Written with DateTime.ToString() in the current culture, so it must be parsed under the
        /// same culture to round-trip.
        /// </summary>
        public string UTCString { get; set; }

        public DateTimeUTC()
        {
            UTCString = "";
        }

        public DateTime GetLocalDateTime()
        {
            return GetUTCDateTime().ToLocalTime();
        }

        public DateTime GetUTCDateTime()
        {
            return ConvertStringToDateTime();
        }

        public void SetUTCDateTimeToNow()
        {
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            // The default format drops fractional seconds.
            UTCString = now.ToString();
        }

        public TimeSpan TimeSpanToNow
        {
            get
            {
                DateTime now = DateTime.Now;
                now = now.ToUniversalTime();
                // Because the stored time lacks sub-second precision, the span includes the
                // current fraction of a second. An unparseable string measures from
                // DateTime.MinValue.
                return now.Subtract(GetUTCDateTime());
            }
        }

        DateTime ConvertStringToDateTime()
        {
            try
            {
                DateTime parsed = DateTime.Parse(UTCString);
                // Rebuilt with Kind set to Utc and with milliseconds dropped, so ToLocalTime
                // treats the value as UTC.
                return new DateTime(parsed.Year, parsed.Month, parsed.Day, parsed.Hour, parsed.Minute, parsed.Second, DateTimeKind.Utc);
            }
            catch
            {
                // returns minimum date time
                return DateTime.MinValue;
            }
        }
    }

    public class TextServices
    {
        /// <summary>
        /// Example: "hello world foo" with maxCharacters 8 becomes "hello wor", is trimmed back to
        /// "hello" and returns "hello (...)". Text with no space inside the first maxCharacters + 1
        /// characters returns " (...)" alone.
        /// </summary>
        public static string GetPreview(string text, int maxCharacters)
        {
            if (text == null)
                return null;
            string res = text;
            // Only a text longer than maxCharacters is cut and gets the dots.
            if (res.Length > maxCharacters)
            {
                // The added space keeps a word that ends exactly at maxCharacters. For example,
                // "hello world" with 5 yields "hello " and then "hello".
                res += " ";
                res = res.Substring(0, maxCharacters + 1);
                res = AddDots(CutAfterFullWord(res));
            }

            return res;
        }

        /// <summary>
        /// Drops one character per call until the string ends in a space that follows a non-space,
        /// then removes that space. Recursion depth grows with the string length.
        /// </summary>
        static string CutAfterFullWord(string text)
        {
            if (text.Length <= 1)
            {
                return "";
            }
            else if (text[text.Length - 1] == ' '
                && text[text.Length - 2] != ' ')
            {
                return text.Substring(0, text.Length - 1);
            }
            else
            {
                return CutAfterFullWord(text.Substring(0, text.Length - 1));
            }
        }

        static string AddDots(string text)
        {
            return text + " (...)";
        }
    }

    public class OnlineLog
    {
        public int OnlineLogId { get; set; }
        public LogDataVersionType DataVersion { get; set; }
        public LogEcuType EcuType { get; set; }
        public byte[] Data { get; set; }

        public int DataVersionTypeKey {
            get {
                return (int) DataVersion;
            }
            set {
                DataVersion = (LogDataVersionType) value;
            }
        }

        public int EcuTypeKey {
            get {
                return (int) EcuType;
            }
            set {
                EcuType = (LogEcuType) value;
            }
        }

        public OnlineLog ()
        {
        }

        /// <summary>
        /// OnlineLogId is not copied, and the Data array reference is shared, not duplicated.
        /// </summary>
        public void Update(OnlineLog udpatedOnlineLog)
        {
            this.DataVersion = udpatedOnlineLog.DataVersion;
            this.EcuType = udpatedOnlineLog.EcuType;
            this.Data = udpatedOnlineLog.Data;
        }

        /// <summary>
        /// The properties must be set before InitializeConversion, and only the first record is
        /// decoded. Speed stays at its default and feeds the Timestamp value. Data must be
        /// non-null, or ConvertSingleLine fails.
        /// </summary>
        public StatusValuesConverter GetConverterWithData(Configuration configuration)
        {
            StatusValuesConverter statusValuesConverter = new StatusValuesConverter();
            statusValuesConverter.EcuType = EcuType;
            statusValuesConverter.DataVersionType = DataVersion;
            statusValuesConverter.UserConfiguration = configuration;
            statusValuesConverter.InitializeConversion(Data);
            statusValuesConverter.ConvertSingleLine();
            return statusValuesConverter;
        }

    }
}
