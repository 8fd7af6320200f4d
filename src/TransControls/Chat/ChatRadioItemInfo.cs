/*
 * Plain data holder pairing chat name and value strings with a bitmap icon.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;

namespace RalmeRo.TransControls.Chat
{
    public class ChatRadioItemInfo
    {
        public string ChatName { get; set; } = string.Empty;
        public string ChatValue { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the two strings, this starts null until assigned.
        /// </summary>
        public Avalonia.Media.Imaging.Bitmap ChatIcon { get; set; }
    }
}
