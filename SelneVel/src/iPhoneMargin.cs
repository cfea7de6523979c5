namespace SelneVel
{
    /// <summary>
    /// The insets of an iPhone screen (notch and home indicator) that content must stay clear of.
    /// </summary>
    public class iPhoneMargin
    {
        public double Top { get; set; }

        public double Bottom { get; set; }
    }
}
