using System.Runtime.ConstrainedExecution;

namespace TALDAREN.Plugin.FlowManagement.Abstractions.Jobs
{
    /// <summary>
    /// Email 发送参数
    /// </summary>
    public class EmailSendingArgs
    {
        /// <summary>
        /// Sets only the recipients, subject, body and HTML flag. The SMTP settings stay null, zero
        /// or false until they are assigned afterwards. The body is treated as HTML unless false is
        /// passed.
        /// </summary>
        public EmailSendingArgs(string to, string subject, string body, bool isBodyHtml = true)
        {
            To = to;
            Subject = subject;
            Body = body;
            IsBodyHtml = isBodyHtml;
        }


        /// <summary>
        /// 目标邮件地地址组，多个使用逗号分隔
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// 邮件正文
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        ///  包含html
        /// </summary>
        public bool IsBodyHtml { get; set; }


        /// <summary>
        /// Smtp Host
        /// </summary>
        public string? SmtpHost { get; set; }

        /// <summary>
        /// Smtp Port
        /// </summary>
        public int SmtpPort { get; set; }

        /// <summary>
        /// Smtp登录账户
        /// </summary>
        public string? SmtpUserName { get; set; }

        /// <summary>
        /// Smtp登录密码
        /// </summary>
        public string? SmtpPassword { get; set; }

        /// <summary>
        /// 启用Ssl
        /// </summary>
        public bool SmtpEnableSsl { get; set; }

        /// <summary>
        /// Smtp邮件地址
        /// </summary>
        public string? FromAddress { get; set; }

        /// <summary>
        /// smtp显示名称
        /// </summary>
        public string? FromDisplayName { get; set; }
    }
}
