using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace HelperLibrary.Keyboard
{
    /// <summary>One key of the on-screen keyboard. Value is what SendKeys types; Text is the caption.</summary>
    public class KeyboardKey
    {
        public bool Enabled { get; set; } = true;
        public KeyboardControl.AdvancedKeyType KeyType { get; set; }
        public string Value { get; set; }
        public string Text { get; set; }
        public string UpperValue { get; set; }
        public string UpperText { get; set; }
    }

    public class KeyboardEventArgs : EventArgs
    {
        public KeyboardKey KeyboardKey { get; private set; }

        public KeyboardEventArgs(KeyboardKey keyboardKey)
        {
            KeyboardKey = keyboardKey;
        }
    }

    /// <summary>
    /// An on-screen keyboard. Each key pressed raises KeyboardKeyClick; Shift and Caps Lock are
    /// not typing keys: they toggle their pressed state, and the captions show the upper case
    /// while either is on.
    /// </summary>
    public class KeyboardControl : UserControl
    {
        public enum KeyboardTypes
        {
            Full
        }

        public enum AdvancedKeyType
        {
            Standard,
            Shift,
            CapsLock
        }

        private const string SendKeysSpecials = "+^%~(){}[]";
        private KeyboardTypes keyboardType;
        private readonly List<Button> keyButtons = new List<Button>();

        public event EventHandler<KeyboardEventArgs> KeyboardKeyClick;

        /// <summary>Background of a key while it is pressed; none when null.</summary>
        public Image KeyboardKeyDown { get; set; }

        /// <summary>Background of a key under the mouse; none when null.</summary>
        public Image KeyboardKeyHover { get; set; }

        public bool IsShiftPressed { get; private set; }
        public bool IsCapsLockPressed { get; private set; }

        public KeyboardControl()
        {
            KeyboardType = KeyboardTypes.Full;
        }

        public KeyboardTypes KeyboardType
        {
            get { return keyboardType; }
            set
            {
                keyboardType = value;
                LayoutKeys();
            }
        }

        private static KeyboardKey Typing(char lower, char upper)
        {
            Func<char, string> value = c => SendKeysSpecials.IndexOf(c) >= 0 ? "{" + c + "}" : c.ToString();
            return new KeyboardKey { Value = value(lower), Text = lower.ToString(), UpperValue = value(upper), UpperText = upper.ToString() };
        }

        private void LayoutKeys()
        {
            foreach (var button in keyButtons)
                button.Dispose();
            keyButtons.Clear();

            var rows = new List<List<KeyboardKey>>
            {
                "`1234567890-=".Zip("~!@#$%^&*()_+", Typing).ToList(),
                "qwertyuiop[]\\".Zip("QWERTYUIOP{}|", Typing).ToList(),
                "asdfghjkl;'".Zip("ASDFGHJKL:\"", Typing).ToList(),
                "zxcvbnm,./".Zip("ZXCVBNM<>?", Typing).ToList(),
            };
            rows[0].Add(new KeyboardKey { Value = "{BACKSPACE}", Text = "Backspace", UpperValue = "{BACKSPACE}", UpperText = "Backspace" });
            rows[2].Insert(0, new KeyboardKey { KeyType = AdvancedKeyType.CapsLock, Text = "Caps Lock", UpperText = "Caps Lock" });
            rows[3].Insert(0, new KeyboardKey { KeyType = AdvancedKeyType.Shift, Text = "Shift", UpperText = "Shift" });
            rows.Add(new List<KeyboardKey> { new KeyboardKey { Value = " ", Text = "Space", UpperValue = " ", UpperText = "Space" } });

            const int keySize = 44, gap = 4;
            for (int row = 0; row < rows.Count; row++)
            {
                int x = row * keySize / 2;
                foreach (var key in rows[row])
                {
                    int width = key.Text.Length > 1 ? (key.Text == "Space" ? keySize * 8 : keySize * 2) : keySize;
                    var button = new Button { Tag = key, TabStop = false, Bounds = new Rectangle(x, row * (keySize + gap), width, keySize), Text = key.Text };
                    button.Click += KeyButton_Click;
                    button.MouseDown += (s, e) => ((Button)s).BackgroundImage = KeyboardKeyDown;
                    button.MouseUp += (s, e) => ((Button)s).BackgroundImage = null;
                    button.MouseEnter += (s, e) => ((Button)s).BackgroundImage = KeyboardKeyHover;
                    button.MouseLeave += (s, e) => ((Button)s).BackgroundImage = null;
                    keyButtons.Add(button);
                    Controls.Add(button);
                    x += width + gap;
                }
            }
        }

        private void KeyButton_Click(object sender, EventArgs e)
        {
            var key = (KeyboardKey)((Button)sender).Tag;
            if (key.KeyType == AdvancedKeyType.Shift)
                IsShiftPressed = !IsShiftPressed;
            else if (key.KeyType == AdvancedKeyType.CapsLock)
                IsCapsLockPressed = !IsCapsLockPressed;

            if (key.KeyType != AdvancedKeyType.Standard)
            {
                bool upper = IsShiftPressed || IsCapsLockPressed;
                foreach (var button in keyButtons)
                {
                    var k = (KeyboardKey)button.Tag;
                    button.Text = upper ? k.UpperText : k.Text;
                    if (k.KeyType != AdvancedKeyType.Standard)
                        button.FlatStyle = (k.KeyType == AdvancedKeyType.Shift ? IsShiftPressed : IsCapsLockPressed) ? FlatStyle.Flat : FlatStyle.Standard;
                }
            }

            KeyboardKeyClick?.Invoke(this, new KeyboardEventArgs(key));
        }
    }
}
