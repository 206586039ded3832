/*
 * Sends a UTF-8 mail over SMTP on a worker thread, with the same address as sender and recipient.
 * A coroutine then waits for the thread to end and calls back on the game loop, passing true if
 * sending threw.
 */
using System;
using System.Collections;
using System.Net.Mail;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Envoi d'un mail par SMTP, hors du thread principal ; le résultat (true en cas d'erreur) revient dans la boucle de jeu.
/// </summary>
public static class SendMail
{
    public static void Send(string pTo, string pSubject, string pBody, Action<bool> pOnResult)
    {
        // Host and port are read on the calling thread, before the worker starts.
        string lHost = ConfigurationManager.GetSmtpServer();
        int lPort = ConfigurationManager.GetSmtpPort();
        bool lError = false;

        Thread lThread = new Thread(() =>
        {
            try
            {
                using (SmtpClient lClient = new SmtpClient(lHost, lPort))
                using (MailMessage lMessage = new MailMessage(pTo, pTo, pSubject, pBody))
                {
                    lMessage.SubjectEncoding = Encoding.UTF8;
                    lMessage.BodyEncoding = Encoding.UTF8;
                    lClient.Send(lMessage);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Erreur lors de l'envoi du mail à " + pTo + " : " + e.Message);
                lError = true;
            }
        });
        lThread.Start();
        CoroutineObject.GetInstance().StartCoroutine(WaitResult(lThread, () => lError, pOnResult));
    }

    private static IEnumerator WaitResult(Thread pThread, Func<bool> pError, Action<bool> pOnResult)
    {
        // Polling once per frame keeps the main thread free, and the callback then runs inside the
        // coroutine rather than on the worker thread.
        while (pThread.IsAlive)
        {
            yield return null;
        }
        pThread.Join();
        pOnResult(pError());
    }
}
