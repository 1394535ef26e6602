using System;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace FentaDex.Messaging;
/// <summary>
/// Sends a text message as email to the carrier's email-to-SMS gateway, addressed as
/// digits@gateway.
/// </summary>
public static class Sms
{
    /// <summary>
    /// Carriers
    /// ref: http://www.emailtextmessages.com/ 
    /// </summary>
    public enum Carrier
    {
        ATT,
        BoostMobile,
        Cingular,
        Cricket,
        MetroPcs,
        Nextel,
        Sprint,
        TMobile,
        UsCellular,
        Verizon,
        VirginMobile,
    }

    /// <summary>
    /// Sends an SMS message to the specified <paramref name="phoneNumber"/> via the specified <paramref name="carrier"/>.
    /// </summary>
    /// <param name="phoneNumber">The phone number.</param>
    /// <param name="carrier">The carrier.</param>
    /// <param name="from">The email sender of the msg.</param>
    /// <param name="message">The message.</param>
    /// <param name="smtpClient">The smtp client.</param>
    /// <exception cref="System.ArgumentNullException">from</exception>
    public static void Send(
        string phoneNumber,
        Carrier carrier,
        string message,
        MailAddress from,
        SmtpClient smtpClient = null)
    {
        // The recipient is built before the sender check, so a bad phone number or carrier is
        // reported ahead of a null sender.
        var toAddress = GetMailAddress(phoneNumber, carrier);
        if (from == null)
            throw new ArgumentNullException(nameof(from));
        using var msg = new MailMessage(from, toAddress)
        {
            Body = message
        };

        // A client created here is disposed after the send. A client passed in by the caller is
        // left for the caller to dispose.
        if (smtpClient == null)
        {
            // With no client given, the host and credentials come from the application's mail
            // configuration.
            using (var smtp = new SmtpClient())
                smtp.Send(msg);
        }
        else
        {
            smtpClient.Send(msg);
        }
    }

    /// <summary>
    /// Gets the mail address.
    /// </summary>
    /// <param name="phoneNumber">The phone number.</param>
    /// <param name="carrier">The carrier.</param>
    private static MailAddress GetMailAddress(string phoneNumber, Carrier carrier)
    {
        var digits = GetDigits(phoneNumber);
        var gateway = GetGateway(carrier);

        // For example, "(555) 123-4567" becomes "5551234567@" followed by the gateway.
        return new MailAddress($"{digits}@{gateway}");
    }

    /// <summary>
    /// Gets the digits.
    /// </summary>
    /// <param name="phoneNumber">The phone number.</param>
    /// <exception cref="System.ArgumentException">
    /// Phone number is null or whitespace. - phoneNumber
    /// or
    /// Phone number contains no numbers. - phoneNumber
    /// </exception>
    private static string GetDigits(string phoneNumber)
    {
        if (string.IsNullOrWhiteSpace(phoneNumber))
        {
            throw new ArgumentException(
                "Phone number is null or whitespace.",
                nameof(phoneNumber));
        }

        // Every non-digit is removed, including '+', spaces and punctuation, so a country code
        // stays in as plain digits.
        var digits = _nonNumeric.Replace(phoneNumber, string.Empty).Trim();
        // Input such as "n/a" passes the first check but has no digits, so it fails here.
        if (string.IsNullOrWhiteSpace(digits))
        {
            throw new ArgumentException(
                "Phone number contains no numbers.",
                nameof(phoneNumber));
        }

        return digits;
    }

    /// <summary>
    /// Built once and shared by all calls. A Regex instance can be used from several threads at
    /// once.
    /// </summary>
    private static Regex _nonNumeric = new Regex("[^0-9]+", (RegexOptions.Multiline | RegexOptions.Compiled));

    /// <summary>
    /// Gets the gateway.
    /// </summary>
    /// <param name="carrier">The carrier.</param>
    /// <exception cref="System.ArgumentException">
    /// Carrier unknown or unsupported. - carrier
    /// </exception>
    private static string GetGateway(Carrier carrier)
    {
        string gateway;
        // ref: http://www.emailtextmessages.com/
        switch (carrier)
        {
            case Carrier.ATT:
                gateway = "txt.att.net";
                break;
            case Carrier.BoostMobile:
                gateway = "myboostmobile.com";
                break;
            case Carrier.Cingular:
                gateway = "mobile.mycingular.net";
                break;
            case Carrier.Cricket:
                gateway = "sms.mycricket.com";
                break;
            case Carrier.MetroPcs:
                gateway = "mymetropcs.com";
                break;
            case Carrier.Nextel:
                gateway = "messaging.nextel.com";
                break;
            case Carrier.Sprint:
                gateway = "messaging.sprintpcs.com";
                break;
            case Carrier.TMobile:
                gateway = "tmomail.net";
                break;
            case Carrier.UsCellular:
                gateway = "email.uscc.net";
                break;
            case Carrier.Verizon:
                gateway = "vtext.com";
                break;
            case Carrier.VirginMobile:
                gateway = "vmobl.com";
                break;
            // Reached for values outside the declared members, e.g. an integer cast to Carrier.
            // Every new Carrier member needs a case here.
            default:
                throw new ArgumentException(
                    "Carrier unknown or unsupported.",
                    nameof(carrier));
        }

        return gateway;
    }
}
