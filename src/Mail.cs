/*
 * Sends one email over SMTP using the fields on a Mail instance. The fields come from the
 * six-argument constructor, or are assigned one by one after the empty constructor, and they must
 * be set before Send is called. Send reports the outcome as a bool and passes any exception to
 * GALDAVO.Error.Record instead of throwing.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.Net;
namespace GALDAVO
{
    public class Mail
    {
        public string server;
        public string user;
        public string pwd;
        public string receiver;
        public string title;
        public string content;

        public Mail(string server,string user,string pwd,string receiver, string title,string  content)
        {
            this.server = server;
            this.user = user;
            this.pwd = pwd;
            this.receiver = receiver;
            this.title = title;
            this.content = content;

        }

        public Mail()
        { 
        }

        public bool Send() {
            try
            {

                using (SmtpClient smtpClient = new SmtpClient(server))
                {
                    smtpClient.UseDefaultCredentials = false;
                    // The user field serves as both the login name and, below, the sender address,
                    // so it has to be an address the mail server accepts.
                    smtpClient.Credentials = new NetworkCredential(user, pwd); 
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    using (MailMessage mailMessage = new MailMessage(user, receiver, title,content))
                    {
                        mailMessage.BodyEncoding = Encoding.UTF8;
                        mailMessage.IsBodyHtml = true;
                        smtpClient.Send(mailMessage);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure ends here and yields false, whether it is a field left unset, a
                // malformed address or a rejected login.
                GALDAVO.Error.Record("邮件发送出错",e.ToString());
                return false;
            }
            
        }




    }
}
