/*
 * Shows or hides a curtain panel that carries a localized not-supported message, using storyboards
 * for both animated and immediate transitions. Init must run first to set the editor, the message
 * text and the upgrade link. A shared animInProgress flag blocks new animated shows, hides and
 * text pulses until a completion handler clears it. The immediate variants ignore that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.X3.PluginInterfaces;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    public partial class DataloggingCurtain : UserControl
    {
        const String featureNotSupported = "FeatureNotSupported";
        const String upgradeSWUrl = "UpgradeUrl";
        /// <summary>
        /// Set when Show, Hide or PulseTextAnimation starts a storyboard and cleared by the
        /// completion handlers. While it is set, those three methods do nothing.
        /// </summary>
        bool animInProgress;
        IX3Editor editor;
        private String upgradeUrl;

        public DataloggingCurtain()
        {
            InitializeComponent();
        }

        public void Init(IX3Editor _editor)
        {
            editor = _editor;
            // With a null editor the default font is kept, but the message and the upgrade link
            // are still loaded.
            if (editor != null)
                dropdownText.FontFamily = new FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
            dropdownText.Text = LocalizedContentProvider.GetLocalizedValue(featureNotSupported);
            upgradeUrl = LocalizedContentProvider.GetLocalizedValue(upgradeSWUrl);
        }

        public void PulseTextAnimation()
        {
            if (Visibility == Visibility.Visible && animInProgress == false)
            {
                animInProgress = true;
                textPulse.Begin();
            }
        }

        public void HideWithoutAnimation()
        {
            if (Visibility == Visibility.Visible)
            {
                // Runs the raising storyboard at once so the curtain is in its raised state before
                // it collapses. The animation flag is left untouched.
                curtainEffectUpImmediate.Begin();
                Visibility = Visibility.Collapsed;
            }
        }

        public void ShowWithoutAnimation()
        {
            if (Visibility == Visibility.Collapsed)
            {
                curtainEffectDownImmediate.Begin();
                Visibility = Visibility.Visible;
            }
        }
        public void Show()
        {
            if (Visibility != Visibility.Visible && animInProgress == false)
            {
                // Made visible before the storyboard starts so the lowering animation can be seen.
                Visibility = Visibility.Visible;
                animInProgress = true;
                curtainEffectDown.Begin();
            }
        }

        public void Hide()
        {
            if (Visibility == Visibility.Visible && animInProgress == false)
            {
                animInProgress = true;
                // Visibility stays Visible here; CurtainUp_Completed collapses the control once
                // the animation ends.
                curtainEffectUp.Begin();
            }
        }

        private void CurtainDown_Completed(object sender, EventArgs e)
        {
            animInProgress = false;
        }

        private void CurtainUp_Completed(object sender, EventArgs e)
        {
            Visibility = Visibility.Collapsed;
            animInProgress = false;
        }

        private void communityTooltip_MouseEnter(object sender, MouseEventArgs e)
        {
            info.Cursor = Cursors.Hand;
        }

        private void communityTooltip_MouseLeave(object sender, MouseEventArgs e)
        {
            info.Cursor = Cursors.Arrow;
        }

        private void info_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the localized upgrade address that Init read.
            editor.OpenUrl(upgradeUrl);
        }  

        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            animInProgress = false;
        }
    }
}
