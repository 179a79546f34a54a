/*
 * Gates an uninstall behind a password prompt and reports the outcome through the process exit
 * code. Run with /validate as the first argument, Main hands off to ValidatePassword, which calls
 * ShowPasswordDialog up to three times and compares a salted PBKDF2 hash of each entry with the
 * stored hash. Exit code 0 means a match; 1 means cancelled, three wrong entries, or a run without
 * the switch, which only shows an informational message.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace HelpAgentUninstall
{
    class Program
    {
        // Only a salted PBKDF2 hash (HMAC-SHA1, 10000 rounds) of the password is kept, not the password.
        private const string UNINSTALL_PASSWORD_HASH = "gJEOHtUFgyS77RQfPGnYb53/zsZ=";
        private const string UNINSTALL_PASSWORD_SALT = "6rJYiiKXBCUOYwxlQMfqFw==";

        [STAThread]
        static int Main(string[] args)
        {
            // The length check guards the index, and ToLower makes the switch case-insensitive, so
            // "/VALIDATE" also works; further arguments are ignored.
            if (args.Length > 0 && args[0].ToLower() == "/validate")
            {
                return ValidatePassword();
            }
            else
            {
                MessageBox.Show(
                    "Para desinstalar o HELP Agent, use o Painel de Controle do Windows.\n\n" +
                    "Adicionar ou Remover Programas > HELP Agent",
                    "HELP Agent",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return 1;
            }
        }

        static int ValidatePassword()
        {
            int attempts = 0;

            while (attempts < 3)
            {
                string password = ShowPasswordDialog();

                // Null comes only from a cancelled or closed dialog, which ends at once without
                // using up an attempt; an empty entry confirmed with OK is hashed and counted like
                // any other.
                if (password == null)
                {
                    return 1;
                }

                byte[] salt = Convert.FromBase64String(UNINSTALL_PASSWORD_SALT);
                // Derives 20 bytes with the stored salt and 10000 iterations, matching the
                // parameters the stored hash was made with; any change to salt, count or length
                // makes every password fail.
                if (Convert.ToBase64String(new Rfc2898DeriveBytes(password, salt, 10000).GetBytes(20)) ==
                    UNINSTALL_PASSWORD_HASH)
                {
                    return 0;
                }

                attempts++;
                // Worked example: after the first wrong entry attempts is 1 and "1 de 3" is shown;
                // after the third it is 3, the cancel message shows and the loop exits to return
                // 1.
                if (attempts < 3)
                {
                    MessageBox.Show("Senha incorreta! Tentativa " + attempts + " de 3.", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Senha incorreta! Desinstalacao cancelada.", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return 1;
        }

        static string ShowPasswordDialog()
        {
            Form dialog = new Form();
            Label lblMessage = new Label();
            TextBox txtPassword = new TextBox();
            Button btnOK = new Button();
            Button btnCancel = new Button();

            dialog.Text = "Desinstalacao Protegida";
            lblMessage.Text = "Digite a senha de administrador para desinstalar:";
            txtPassword.PasswordChar = '*';
            btnOK.Text = "OK";
            btnCancel.Text = "Cancelar";
            btnOK.DialogResult = DialogResult.OK;
            btnCancel.DialogResult = DialogResult.Cancel;

            lblMessage.SetBounds(10, 15, 280, 20);
            txtPassword.SetBounds(10, 40, 280, 25);
            btnOK.SetBounds(130, 75, 75, 25);
            btnCancel.SetBounds(215, 75, 75, 25);

            dialog.ClientSize = new System.Drawing.Size(300, 110);
            dialog.Controls.AddRange(new Control[] { lblMessage, txtPassword, btnOK, btnCancel });
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.CenterScreen;
            dialog.MinimizeBox = false;
            dialog.MaximizeBox = false;
            // Enter confirms and Escape cancels; closing the window also yields a non-OK result,
            // so it is treated as a cancel.
            dialog.AcceptButton = btnOK;
            dialog.CancelButton = btnCancel;

            DialogResult result = dialog.ShowDialog();
            // The text is captured before the form is disposed and returned only when OK was
            // chosen.
            string password = txtPassword.Text;
            // Disposing the form disposes its controls too, so no window handle is left per try.
            dialog.Dispose();

            if (result == DialogResult.OK)
            {
                return password;
            }

            return null;
        }
    }
}
