/*
 * Registers the application with a product key typed into the window. Whenever the key text
 * changes, the register button is enabled only if the text parses into a ProductKey that
 * ProductKey.IsValid accepts for AppGuid. Callers must set AppGuid and RegistrationState before
 * the user clicks register. AppGuid starts as Guid.Empty, which makes every key invalid, and a
 * missing RegistrationState throws on click. Registering also needs an administrator, checked only
 * at click time.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SollaZa.Registration;
using System.Diagnostics;
using System.Resources;
using System.Reflection;

namespace SollaZa.View
{
    /// <summary>
    /// Interaction logic for RegistrationWindow.xaml
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        private ResourceManager resourceManager;
        public RegistrationWindow()
        {
            InitializeComponent();
            // Keeps registering impossible until the caller assigns the real application id.
            AppGuid = Guid.Empty;
            buyLink.NavigateUri = App.BuyURI;
            keyTextBox1.KeyTextChanged += new EventHandler(keyTextBox1_KeyTextChanged);
            resourceManager = new ResourceManager("SollaZa.View.StringTable", Assembly.GetExecutingAssembly());
        }

        void keyTextBox1_KeyTextChanged(object sender, EventArgs e)
        {
            registerButton.IsEnabled = IsKeyValid();
        }

        private ProductKey ComputeKey()
        {
            try
            {
                // A key that KeyParser rejects with ArgumentException becomes null, so bad input
                // only disables the button instead of escaping the text-changed handler. Other
                // exceptions still propagate.
                return KeyParser.StringToKey(keyTextBox1.KeyText);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
        /// <summary>
        /// The GUID of the application for which to register
        /// </summary>
        public Guid AppGuid { get; set; }

        /// <summary>
        /// Is the key in the text box valid for the application?
        /// </summary>
        private bool IsKeyValid()
        {
            if(AppGuid.Equals(Guid.Empty))
            {
                return false;
            }
            ProductKey key = ComputeKey();
            if (key != null)
            {
                return ProductKey.IsValid(key, AppGuid);
            }
            else
            {
                return false;
            }
        }


        private RegistrationState registrationState;
        public RegistrationState RegistrationState
        {
            get
            {
                return registrationState;
            }
            set
            {
                registrationState = value;
            }
        }


        private void registerButton_Click(object sender, RoutedEventArgs e)
        {
            
            // This is a caller setup error, not user input, so it throws instead of showing a
            // message.
            if( RegistrationState == null )
            {
                throw new InvalidOperationException("RegistrationState has not been assigned");
            }
            // The admin check runs before the key is checked, so a non-admin sees the notice even
            // with a valid key, and the window stays open.
            if (!Permissions.UserIsAdmin())
            {
                var adminMsg = resourceManager.GetString("adminRequired");
                var adminTitle = resourceManager.GetString("adminRequiredTitle");
                // System.Windows.MessageBox takes the text first and the caption second.
                MessageBox.Show(adminMsg, adminTitle, MessageBoxButton.OK);
            }
            else if( IsKeyValid() )
            {
                // The key is parsed again here rather than reused. It is non-null because
                // IsKeyValid just returned true for the same text.
                RegistrationState.Register(ComputeKey());
                this.Close();                
            }
        }

        private void contTrialButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void buyLink_Click(object sender, RoutedEventArgs e)
        {
            string navigateTo = buyLink.NavigateUri.AbsoluteUri;
            if (!String.IsNullOrEmpty(navigateTo))
            {
                // The buy URL is passed straight to Process.Start, and an empty AbsoluteUri is
                // skipped.
                Process.Start(navigateTo);
            }
        }

        private void keyTextBox1_TextInput(object sender, TextCompositionEventArgs e)
        {

        }
    }
}
