/*
 * Sends a plain-text e-mail over SMTP with System.Net.Mail. The three shorter Send overloads
 * forward to the twelve-argument one, filling in null CC and reply-to, SSL off and no attachments
 * where those are absent. That method parses each semicolon-separated address list with one regex
 * and encodes display names and the subject through EncodeMailHeader. It then adds the attachment
 * files that exist, sends, and disposes the message in every case. The static constructor installs
 * a certificate check on ServicePointManager, which applies to the whole AppDomain and not only to
 * mail.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace AIM.Core.Net {
  /// <summary>
  /// E-Mailの送信を行うクラス
  /// </summary>
  public class Mail {
    // SSL証明書エラーハンドル
    static RemoteCertificateValidationCallback _sslCallBack = new RemoteCertificateValidationCallback(OnRemoteCertificateValidationCallback);

    /// <summary>
    /// コンストラクター
    /// </summary>
    static Mail() {
        // Runs once before the class is first used and replaces any callback set earlier. From
        // then on a server certificate is accepted only when there are no policy errors, so with
        // ssl true an untrusted or mismatched certificate makes Send throw.
        ServicePointManager.ServerCertificateValidationCallback = _sslCallBack;
    }

    /// <summary>
    /// E-Mailの送信を行います
    /// </summary>
    /// <param name="from">送信者</param>
    /// <param name="to">送信先</param>
    /// <param name="host">サーバー名</param>
    /// <param name="port">ポート番号</param>
    /// <param name="account">ユーザ名</param>
    /// <param name="password">パスワード</param>
    /// <param name="subject">件名</param>
    /// <param name="contents">本文</param>
    public static void Send(string from, string to, string host, int port, string account, string password, string subject, string contents) {
     Send(from, to, null, null, host, port, account, password, false, subject, contents, null);
    }

    /// <summary>
    /// E-Mailの送信を行います
    /// </summary>
    /// <param name="from">送信者</param>
    /// <param name="to">送信先</param>
    /// <param name="cc">CC</param>
    /// <param name="reply">送信元</param>
    /// <param name="host">サーバー名</param>
    /// <param name="port">ポート番号</param>
    /// <param name="account">ユーザ名</param>
    /// <param name="password">パスワード</param>
    /// <param name="subject">件名</param>
    /// <param name="contents">本文</param>
    public static void Send(string from, string to, string cc, string reply, string host, int port, string account, string password, bool ssl, string subject, string contents) {
     Send(from, to, cc, reply, host, port, account, password, ssl, subject, contents, null);
    }

    /// <summary>
    /// E-Mailの送信を行います
    /// </summary>
    /// <param name="from">送信者</param>
    /// <param name="to">送信先</param>
    /// <param name="host">サーバー名</param>
    /// <param name="port">ポート番号</param>
    /// <param name="account">ユーザ名</param>
    /// <param name="password">パスワード</param>
    /// <param name="subject">件名</param>
    /// <param name="contents">本文</param>
    /// <param name="attachFiles">添付ファイル</param>
    public static void Send(string from, string to, string host, int port, string account, string password, string subject, string contents, string[] attachFiles) {
     Send(from, to, null, null, host, port, account, password, false, subject, contents, attachFiles);
    }

    /// <summary>
    /// E-Mailの送信を行います
    /// </summary>
    /// <param name="from">送信者</param>
    /// <param name="to">送信先</param>
    /// <param name="cc">CC</param>
    /// <param name="reply">送信元</param>
    /// <param name="host">サーバー名</param>
    /// <param name="port">ポート番号</param>
    /// <param name="account">ユーザ名</param>
    /// <param name="password">パスワード</param>
    /// <param name="subject">件名</param>
    /// <param name="contents">本文</param>
    /// <param name="attachFiles">添付ファイル</param>
    public static void Send(string from, string to, string cc, string reply, string host, int port, string account, string password, bool ssl, string subject, string contents, string[] attachFiles) {
        MailMessage mail = null;

        try {
          Regex  re    = new Regex("(?:(?<disp>[^<>;]+)<(?<address>[^<>;]+)>|(?<address>[^<>;]+));");
          Match  ma    = null;
          Encoding enc = Encoding.GetEncoding(50220);

          mail = new MailMessage();
          // The ';' is appended so the last or only entry is terminated like the others. Only the
          // first match is used for From, and if nothing matches, From is left unset.
          ma   = re.Match(from + ";");
          if(ma.Success) {
            if(String.IsNullOrEmpty(ma.Groups["disp"].Value)) {
              mail.From = new MailAddress(ma.Groups["address"].Value);
            } else {
              // MailAddress receives the display name already in encoded-word form, not raw text.
              mail.From = new MailAddress(ma.Groups["address"].Value, EncodeMailHeader(ma.Groups["disp"].Value, enc));
            }
          }

          // A null or empty to yields no recipients, because null + ';' is just ';'.
          foreach(Match address in re.Matches(to + ";")) {
            if(String.IsNullOrEmpty(address.Groups["disp"].Value)) {
              mail.To.Add(new MailAddress(address.Groups["address"].Value));
            } else {
              mail.To.Add(new MailAddress(address.Groups["address"].Value, EncodeMailHeader(address.Groups["disp"].Value, enc)));
            }
          }

          if(cc != null) {
            foreach(Match address in re.Matches(cc + ";")) {
              if(String.IsNullOrEmpty(address.Groups["disp"].Value)) {
                mail.CC.Add(new MailAddress(address.Groups["address"].Value));
              } else {
                mail.CC.Add(new MailAddress(address.Groups["address"].Value, EncodeMailHeader(address.Groups["disp"].Value, enc)));
              }
            }
          }

          if(reply != null) {
            foreach(Match address in re.Matches(reply + ";")) {
              if(String.IsNullOrEmpty(address.Groups["disp"].Value)) {
                mail.ReplyToList.Add(new MailAddress(address.Groups["address"].Value));
              } else {
                mail.ReplyToList.Add(new MailAddress(address.Groups["address"].Value, EncodeMailHeader(address.Groups["disp"].Value, enc)));
              }
            }
          }

          mail.Subject = EncodeMailHeader(subject, enc);

          // The body uses the same encoding as the headers; SevenBit transfer encoding applies no
          // base64 or quoted-printable to it.
          AlternateView view = AlternateView.CreateAlternateViewFromString(contents, enc, "text/plain");
          view.TransferEncoding = System.Net.Mime.TransferEncoding.SevenBit;
          mail.AlternateViews.Add(view);

          if(attachFiles != null) {
            foreach(string filename in attachFiles) {
              // Null, empty or nonexistent paths are skipped silently instead of failing the send.
              if(filename != null && filename.Length > 0 && File.Exists(filename)) {
                mail.Attachments.Add(new Attachment(filename));
              }
            }
          }

          SmtpClient smtp = new SmtpClient();

          smtp.EnableSsl  = ssl;
          smtp.Host  = host;
          smtp.Port  = port;
          // Credentials are set only when both values are non-null; otherwise the server is
          // contacted without authentication.
          if(account != null && password != null) {
            smtp.Credentials = new NetworkCredential(account, password);
          }

          smtp.Send(mail);

        } finally {
          if(mail != null) {
          try {
            // Dispose releases attachment file handles; its exceptions are swallowed so they
            // cannot replace one already thrown by the try block.
            mail.Dispose();
          } catch {
            // 無視
          }
          }
        }
    }

    /// <summary>
    /// 指定した文字列のエンコードを行います
    /// </summary>
    /// <param name="str">対象の文字列</param>
    /// <param name="enc">エンコード対象文字コード</param>
    /// <returns>変換済み文字列</returns>
    private static string EncodeMailHeader(string str, Encoding enc) {
      // Builds a single RFC 2047 encoded-word: the whole string is converted with enc, base64
      // encoded and wrapped with enc.BodyName as the charset. For example, 'abc' in an
      // ASCII-compatible encoding becomes '=?<BodyName>?B?YWJj?='. A null subject throws here, in
      // GetBytes.
      string base64 = Convert.ToBase64String(enc.GetBytes(str));
      return String.Format("=?{0}?B?{1}?=", enc.BodyName, base64);
    }

    /// <summary>
    /// SSL証明書の確認ルーチン
    /// </summary>
    private static bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
        // 証明書にエラーがない場合のみ成功とする
        return sslPolicyErrors == SslPolicyErrors.None;
    }

  }
}
