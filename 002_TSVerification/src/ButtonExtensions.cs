/*
 * Adds a PerformClick extension that raises a WPF Button's Click from code through its UI
 * Automation peer.
 */
namespace TSVerification
{
    /// <summary>
    /// ButtonのExtensionメソッドを定義している静的クラス
    /// </summary>
    public static class ButtonExtensions
    {
        /// <summary>
        /// Buttonのクリックイベントを発生させる拡張メソッド
        /// </summary>
        /// <param name="button">対象のbutton</param>
        public static void PerformClick(this System.Windows.Controls.Button button)
        {
            if (button == null)
            {
                throw new System.ArgumentNullException("button");
            }

            // A null button has already thrown ArgumentNullException; the peer's Invoke pattern
            // fires Click the way an automation client would.
            var provider = new System.Windows.Automation.Peers.ButtonAutomationPeer(button);
            var invokeProv = provider.GetPattern(System.Windows.Automation.Peers.PatternInterface.Invoke) as System.Windows.Automation.Provider.IInvokeProvider;
            invokeProv.Invoke();
        }
    }
}
