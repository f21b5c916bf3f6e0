namespace Sollano.Framework.UI
{
    public class GuiSystem
    {
        private static readonly GuiSystem _instance = new GuiSystem();

        public static GuiSystem Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Set when the GUI must queue everything again; the GUI's caller clears it once it has.
        /// </summary>
        public bool IsRedrawRequested { get; set; }

        public void SignalRedraw()
        {
            IsRedrawRequested = true;
        }
    }
}
