namespace ScomberWPF.twitter
{
    public partial struct color
    {
        /// <summary>
        /// Keeps the colour's text, such as "C0DEED", so that ToString gives it back as stored.
        /// </summary>
        public color(string str)
        {
            this.str = str.ToCharArray();
        }
    }
}
