namespace ObviFen.Email
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Mail;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Handles the sending of the emails using the singleton inner class EmailThread.
    /// </summary>
    public class MailSender
    {
        /// <summary>
        /// Set by SendEmails when it starts the worker, and cleared by the worker as it exits.
        /// </summary>
        public static bool IsRunning { get; private set; }

        /// <summary>
        /// Builds the email to be send to said recipient and enqueues it into the singleton inner class EmailThread.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The body.</param>
        public void BuildEmail(string from, string to, string subject, string body)
        {
            MailMessage mailMessage = new MailMessage(from, to, subject, body)
            {
                IsBodyHtml = true,
                BodyEncoding = Encoding.UTF8,
                DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure
            };

            // The message only waits in the queue; nothing is sent until SendEmails starts the
            // worker.
            EmailThread.Instance.Messages.Enqueue(mailMessage);
        }

        /// <summary>
        /// Kicks off the SendEmails thread if it isn't already running.
        /// </summary>
        public void SendEmails()
        {
            lock (EmailThread.Instance)
            {
                if (!IsRunning)
                {
                    IsRunning = true;
                    // The thread is a foreground thread, so pending retries can keep the process
                    // alive for several minutes.
                    Thread thread = new Thread(EmailThread.Instance.DoWork);
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// This class handles all the inner details to do with the MailSender class.
        /// The thread running this singleton 'Instance' only stops sending emails when ALL the emails
        /// have been sent from the Queue. Once the queue is empty the thread then exits.
        /// </summary>

        internal class EmailThread
        {
            private static readonly EmailThread instance = new EmailThread();
            public static EmailThread Instance => instance;
            private EmailThread()
            {
                Messages = new ConcurrentQueue<MailMessage>();
            }

            public ConcurrentQueue<MailMessage> Messages { get; private set; }
            private volatile bool _shouldStop;

            /// <summary>
            /// Does the work of sending the emails.
            /// </summary>
            public void DoWork()
            {
                // Counts failures per message by reference. A message is dropped once its count
                // exceeds 10. The first failure stores 0, so a message gets 12 send attempts,
                // spaced 15 s apart.
                Dictionary<MailMessage, int> emailTries = new Dictionary<MailMessage, int>();
                Trace.TraceInformation("MailSender::SendEmails - Begin");

                IsRunning = true;
                _shouldStop = false;
                while (!_shouldStop)
                {
                    // The loop exits as soon as the queue is seen empty. Anything enqueued after
                    // that waits for the next SendEmails call.
                    if (!Messages.IsEmpty)
                    {
                        Trace.TraceInformation("MailSender::SendEmails - Preparing to send...");

                        SmtpClient smtpClient = new SmtpClient
                        {
                            UseDefaultCredentials = false,
                            Host = SmtpSettings.Host,
                            Port = SmtpSettings.Port,
                            EnableSsl = SmtpSettings.EnableSsl,
                            DeliveryMethod = SmtpSettings.DeliveryMethod,
                            TargetName = SmtpSettings.TargetName,
                            Credentials = new NetworkCredential(SmtpSettings.EmailUserName, SmtpSettings.Password)
                        };

                        Queue<MailMessage> requeueMessages = new Queue<MailMessage>();

                        // Drains everything queued so far with one SMTP client. Failed messages
                        // are held back until the drain ends, so they are not retried within the
                        // same pass.
                        while (Messages.TryDequeue(out MailMessage message))
                        {
                            Trace.TraceInformation("MailSender::SendEmails - Sending to {0}", string.Join("; ", message.To));
                            try
                            {
                                smtpClient.Send(message);
                                Trace.TraceInformation("MailSender::SendEmails - Sent");

                                if (emailTries.ContainsKey(message))
                                {
                                    emailTries.Remove(message);
                                }
                            }
                            catch (SmtpException e)
                            {
                                if (emailTries.ContainsKey(message))
                                {
                                    emailTries[message]++;
                                }
                                else
                                {
                                    emailTries.Add(message, 0);
                                }
                                requeueMessages.Enqueue(message);

                                Trace.TraceInformation("MailSender::SendEmails - Error: [{0}]", e.Message);
                            }
                        }

                        foreach (MailMessage mail in requeueMessages)
                        {
                            bool requeue = true;
                            if (emailTries.ContainsKey(mail))
                            {
                                if (emailTries[mail] > 10)
                                {
                                    requeue = false;
                                }
                            }

                            if (requeue) Messages.Enqueue(mail);
                        }

                        try
                        {
                            smtpClient.Dispose();
                            Trace.TraceInformation("MailSender::SendEmails - Disposed");
                        }
                        catch (Exception)
                        {
                            // Ignore errors
                        }

                        // Waits 15 s after every batch, even a fully successful one, before
                        // checking the queue again.
                        Thread.Sleep(15000);
                    }
                    else
                    {
                        // A worker started once IsRunning is cleared resets the stop flag, so this
                        // one leaves the loop directly.
                        IsRunning = false;
                        RequestStop();
                        Trace.TraceInformation("MailSender::SendEmails - No more emails to send");
                        break;
                    }
                }

                Trace.TraceInformation("MailSender::SendEmails - Finished");
            }

            public void RequestStop()
            {
                _shouldStop = true;
            }
        }

    }
}
