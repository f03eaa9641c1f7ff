/*
 * Defines the response codes a transaction can end with, each a fixed instance holding a code,
 * display text and a success flag, and converts raw results into a code and text pair. The static
 * Get method is the main entry: it returns the approved pair whenever the caller reports success,
 * otherwise translates a raw code through a small mapping table, and otherwise wraps the raw code
 * and text under the terminal-defined code "PT". Instances are not registered in any lookup, so
 * the named fields and the mapping table are the only ways to reach them. CreateWithCustomText
 * produces a copy with replacement text.
 */
using System;
using System.Collections.Generic;

namespace Oracle.Bridge.Model
{

    public class ResponseCode
    {

        /// <summary>
        /// Prefix used when a failed raw code has no mapping and no text, e.g. code "Q7" yields
        /// "TERMINAL RC - Q7".
        /// </summary>
        public const string DefaultResponseTextForUnknownRC = "TERMINAL RC - ";

        /// <summary>
        /// Only codes 00, 08, 10, 11 and 16 are built with Success set to true; every other entry
        /// below is a failure.
        /// </summary>
        public static readonly ResponseCode RC00Approved                        = new ResponseCode("00", "TRANSACTION APPROVED", true);
        public static readonly ResponseCode RC01ReferToIssuer                   = new ResponseCode("01", "REFER TO ISSUER", false);
        public static readonly ResponseCode RC02ReferToIssuerSpecial            = new ResponseCode("02", "REFER TO ISSUER", false);
        public static readonly ResponseCode RC03NoMerchant                      = new ResponseCode("03", "NO MERCHANT", false);
        public static readonly ResponseCode RC04PickUpCard                      = new ResponseCode("04", "PICK UP CARD", false);
        public static readonly ResponseCode RC05DoNotHonor                      = new ResponseCode("05", "DO NOT HONOR", false);
        public static readonly ResponseCode RC06Error                           = new ResponseCode("06", "ERROR", false);
        public static readonly ResponseCode RC07PickUpCard                      = new ResponseCode("07", "PICK UP CARD", false);
        /// <summary>
        /// Although this entry carries its own text, the mapping table sends raw "08" to
        /// RC00Approved, so Get reports it as "00" with the approved text.
        /// </summary>
        public static readonly ResponseCode RC08HonerWithIdentification         = new ResponseCode("08", "HONOR WITH IDENTIFICATION", true);
        public static readonly ResponseCode RC09RequestInProgress               = new ResponseCode("09", "REQUEST IN PROGRESS", false);
        public static readonly ResponseCode RC10ApprovedForPartialAmount        = new ResponseCode("10", "APPROVED FOR PARTIAL AMOUNT", true);
        public static readonly ResponseCode RC11ApprovedVIP                     = new ResponseCode("11", "APPROVED VIP", true);
        public static readonly ResponseCode RC12InvalidTransaction              = new ResponseCode("12", "INVALID TRANSACTION", false);
        public static readonly ResponseCode RC13InvalidAmount                   = new ResponseCode("13", "INVALID AMOUNT", false);
        public static readonly ResponseCode RC14InvalidCardNumber               = new ResponseCode("14", "INVALID CARD NUMBER", false);
        public static readonly ResponseCode RC15NoIssuer                        = new ResponseCode("15", "NO ISSUER", false);
        public static readonly ResponseCode RC16ApprovedUpdateTrack3            = new ResponseCode("16", "APPROVED UPDATE TRACK3", true);
        public static readonly ResponseCode RC17DeviceNotRegistered             = new ResponseCode("17", "DEVICE NOT REGISTERED", false);
        public static readonly ResponseCode RC18UserNotFound                    = new ResponseCode("18", "USER NOT FOUND", false);
        public static readonly ResponseCode RC19ReenterLastTransaction          = new ResponseCode("19", "RE ENTER LAST TRANSACTION", false);
        public static readonly ResponseCode RC20NotDefined                      = new ResponseCode("20", "NOT DEFINED", false);
        public static readonly ResponseCode RC21NoActionTaken                   = new ResponseCode("21", "NO ACTION TAKEN", false);
        public static readonly ResponseCode RC22SuspectedMalfunction            = new ResponseCode("22", "SUSPECTED MALFUNCTION", false);
        public static readonly ResponseCode RC23UnacceptableTransactionFee      = new ResponseCode("23", "UNACCEPTABLE TRANSACTION FEE", false);
        public static readonly ResponseCode RC24NoOPenCheckOnThisTable          = new ResponseCode("24", "NO OPEN CHECK ON THIS TABLE", false);
        public static readonly ResponseCode RC25UnableToLocateRecordOnThisFile  = new ResponseCode("25", "UNABLE TO LOCATE RECORD ON THIS FILE", false);
        public static readonly ResponseCode RC26CheckIsOpened                   = new ResponseCode("26", "CHECK IS OPENED", false);
        public static readonly ResponseCode RC27UserNotLoginYet                 = new ResponseCode("27", "USER NOT LOGIN YET", false);
        public static readonly ResponseCode RC28AlreadyPaid                     = new ResponseCode("28", "ALREADY PAID", false);
        public static readonly ResponseCode RC29NoPrivilegeToPerformRefund      = new ResponseCode("29", "NO PRIVILEGE TO PERFORM REFUND", false);
        public static readonly ResponseCode RC30FormatError                     = new ResponseCode("30", "FORMAT ERROR", false);
        public static readonly ResponseCode RC31BankNotSupportedBySwitch        = new ResponseCode("31", "BANK NOT SUPPORTED BY SWITCH", false);
        public static readonly ResponseCode RC32NotDefined                      = new ResponseCode("32", "NOT DEFINED", false);
        public static readonly ResponseCode RC33ExpiredCard                     = new ResponseCode("33", "EXPIRED CARD", false);
        public static readonly ResponseCode RC34SuspectedFraudRetainCard        = new ResponseCode("34", "SUSPECTED FRAUD RETAIN CARD", false);
        public static readonly ResponseCode RC35ContactAcquirerRetainCard       = new ResponseCode("35", "CONTACT ACQUIRER RETAIN CARD", false);
        public static readonly ResponseCode RC36RestrictedCardRetainCard        = new ResponseCode("36", "RESTRICTED CARD RETAIN CARD", false);
        public static readonly ResponseCode RC37ContactAcquirerSecurityRetainCard = new ResponseCode("37", "CONTACT ACQUIRER SECURITY RETAIN CARD", false);
        public static readonly ResponseCode RC38PINTriesExceeded                = new ResponseCode("38", "PIN TRIES EXCEEDED", false);
        public static readonly ResponseCode RC39NoCreditAccount                 = new ResponseCode("39", "NO CREDIT ACCOUNT", false);
        public static readonly ResponseCode RC40FunctionNotSupported            = new ResponseCode("40", "FUNCTION NOT SUPPORTED", false);
        public static readonly ResponseCode RC41LostCard                        = new ResponseCode("41", "LOST CARD", false);
        public static readonly ResponseCode RC42NoUniversalAccount              = new ResponseCode("42", "NO UNIVERSAL ACCOUNT", false);
        public static readonly ResponseCode RC43StolenCard                      = new ResponseCode("43", "STOLEN CARD", false);
        public static readonly ResponseCode RC44NoInvestmentAccount             = new ResponseCode("44", "NO INVESTMENT ACCOUNT", false);
        public static readonly ResponseCode RC45PostingFailure                  = new ResponseCode("45", "POSTING FAILURE", false);
        public static readonly ResponseCode RC46NotDefined                      = new ResponseCode("46", "NOT DEFINED", false);
        public static readonly ResponseCode RC47NotDefined                      = new ResponseCode("47", "NOT DEFINED", false);
        public static readonly ResponseCode RC48NotDefined                      = new ResponseCode("48", "NOT DEFINED", false);
        public static readonly ResponseCode RC49NotDefined                      = new ResponseCode("49", "NOT DEFINED", false);
        public static readonly ResponseCode RC50NotDefined                      = new ResponseCode("50", "NOT DEFINED", false);
        public static readonly ResponseCode RC51InsufficientFunds               = new ResponseCode("51", "INSUFFICIENT FUNDS", false);
        public static readonly ResponseCode RC52NoCheckAccount                  = new ResponseCode("52", "NO CHECK ACCOUNT", false);
        public static readonly ResponseCode RC53NoSavingAccount                 = new ResponseCode("53", "NO SAVINGS ACCOUNT", false);
        public static readonly ResponseCode RC54ExpiredCard                     = new ResponseCode("54", "EXPIRED CARD", false);
        public static readonly ResponseCode RC55IncorrectPIN                    = new ResponseCode("55", "INCORRECT PIN", false);
        public static readonly ResponseCode RC56NoCardRecord                    = new ResponseCode("56", "NO CARD RECORD", false);
        public static readonly ResponseCode RC57FuncNotPermittedToCardHolder    = new ResponseCode("57", "FUNC NOT PERMITTED TO CARDHOLDER", false);
        public static readonly ResponseCode RC58FuncNotPermittedToTerminal      = new ResponseCode("58", "FUNC NOT PERMITTED TO TERMINAL", false);
        public static readonly ResponseCode RC59SuspectedFraud                  = new ResponseCode("59", "SUSPECTED FRAUD", false);
        public static readonly ResponseCode RC60AcceptorContactAcquirer         = new ResponseCode("60", "ACCEPTOR CONTACT ACQUIRER", false);
        public static readonly ResponseCode RC61ExceedsWithdrawelLimit          = new ResponseCode("61", "EXCEEDS WITHDRAWEL LIMIT", false);
        public static readonly ResponseCode RC62RestrictedCard                  = new ResponseCode("62", "RESTRICTED CARD", false);
        public static readonly ResponseCode RC63SecurityViolation               = new ResponseCode("63", "SECURITY VIOLATION", false);
        public static readonly ResponseCode RC64OriginalAmountIncorrect         = new ResponseCode("64", "ORIGINAL AMOUNT INCORRECT", false);
        public static readonly ResponseCode RC65NotDefined                      = new ResponseCode("65", "NOT DEFINED", false);
        public static readonly ResponseCode RC66AcceptorContactAcquirerSecurity = new ResponseCode("66", "ACCEPTOR CONTACT ACQUIRER SECURITY", false);
        public static readonly ResponseCode RC67CaptureCard                     = new ResponseCode("67", "CAPTURE CARD", false);


        /// <summary>
        /// No entries exist for 70 to 74, 76 to 81 or 83 to 89.
        /// </summary>
        public static readonly ResponseCode RC68NotDefined                      = new ResponseCode("68", "NOT DEFINED", false);
        public static readonly ResponseCode RC69NotDefined                      = new ResponseCode("69", "NOT DEFINED", false);
        public static readonly ResponseCode RC75PINTriesExceeded                = new ResponseCode("75", "PIN TRIES EXCEEDED", false);
        public static readonly ResponseCode RC82CVVValidationError              = new ResponseCode("82", "CVV VALIDATION ERROR", false);

        public static readonly ResponseCode RC90CutoffInProgress                = new ResponseCode("90", "CUTOFF IN PROGRESS", false);
        /// <summary>
        /// Two entries share code "91" with different text; since nothing looks instances up by
        /// code, both exist side by side, and the mapping table uses the host-or-switch one for raw
        /// "S8".
        /// </summary>
        public static readonly ResponseCode RC91CardIssuerUnavailable           = new ResponseCode("91", "CARD ISSUER UNAVAILABLE", false);
        public static readonly ResponseCode RC91HostOrSwitchUnavailable         = new ResponseCode("91", "HOST OR SWITCH UNAVAILABLE", false);
        public static readonly ResponseCode RC92UnableToRouteTransaction        = new ResponseCode("92", "UNABLE TO ROUTE TRANSACTION", false);
        public static readonly ResponseCode RC93CannotComplete                  = new ResponseCode("93", "CANNOT COMPLETE", false);
        public static readonly ResponseCode RC94DuplicateTransaction            = new ResponseCode("94", "DUPLICATE TRANSACTION", false);
        public static readonly ResponseCode RC95NotDefined                      = new ResponseCode("95", "NOT DEFINED", false);
        public static readonly ResponseCode RC96SystemError                     = new ResponseCode("96", "SYSTEM ERROR", false);

        public static readonly ResponseCode RC97NotDefined                      = new ResponseCode("97", "NOT DEFINED", false);
        public static readonly ResponseCode RC98NotDefined                      = new ResponseCode("98", "NOT DEFINED", false);
        public static readonly ResponseCode RC99NotDefined                      = new ResponseCode("99", "NOT DEFINED", false);

        /// <summary>
        /// Codes with a letter are not numeric; the mapping table routes raw codes such as "TY",
        /// "TM" and "TI" to P2, P3 and P5.
        /// </summary>
        public static readonly ResponseCode RCP2ReadCardError                   = new ResponseCode("P2", "READ CARD ERROR", false);
        public static readonly ResponseCode RCP3UserCancel                      = new ResponseCode("P3", "USER CANCEL", false);
        public static readonly ResponseCode RCP5UserResponseTimedOut            = new ResponseCode("P5", "USER RESPONSE TIMED OUT", false);
        /// <summary>
        /// Catch-all code that Get returns for every failure the mapping table does not cover, with
        /// text built from the raw code and text.
        /// </summary>
        public static readonly ResponseCode RCPTTerminalDefined                 = new ResponseCode("PT", "TERMINAL DEFINED RESPONSE CODE", false);
        

        /// <summary>
        /// Code, Text and Success are get-only and set just once in the constructor, so each shared
        /// instance cannot be altered; CreateWithCustomText makes a new instance instead.
        /// </summary>
        public string Code { get; }
        public string Text { get; }
        public bool Success { get; }


        /// <summary>
        /// Translates raw codes passed to Get into the instances above; keys are matched exactly
        /// and case-sensitively, and a raw numeric code such as "05" or "51" is not translated into
        /// its like-named entry because only "00" and "08" are listed. This initializer must stay
        /// below the fields it references, since static initializers run in textual order and an
        /// earlier position would store nulls.
        /// </summary>
        static Dictionary<string, ResponseCode> responseMappings = new Dictionary<string, ResponseCode>()
        {
            {"00", RC00Approved},
            {"08", RC00Approved},
            {"PF", RC17DeviceNotRegistered},
            {"BB", RC09RequestInProgress},
            {"BY", RC09RequestInProgress},
            {"PB", RC09RequestInProgress},
            {"XG", RC40FunctionNotSupported},
            {"EZ", RC40FunctionNotSupported},
            {"XF", RC13InvalidAmount},
            {"B5", RC13InvalidAmount},
            {"X0J", RCP5UserResponseTimedOut},
            {"X2", RC96SystemError},
            {"S8", RC91HostOrSwitchUnavailable},
            {"TM", RCP3UserCancel},
            {"TI", RCP5UserResponseTimedOut},
            {"TX", RC92UnableToRouteTransaction},
            {"TY", RCP2ReadCardError},
            {"Z0", RC92UnableToRouteTransaction},
            {"Z5", RC22SuspectedMalfunction}
        };


        // Forbid public construction
        private ResponseCode(string code, string text, bool success)
        {
            // Unlike the other value classes in this namespace, the constructor adds the instance
            // to no lookup, so new instances never affect Get.
            Code = code;
            Text = text;
            Success = success;
        }

        /// <summary>
        /// Copies the code and success flag of an existing entry and swaps in new text, e.g.
        /// RC05DoNotHonor with "CARD BLOCKED" gives code "05", that text and Success false; a null
        /// or empty custom text keeps the original text, and a null entry throws
        /// ArgumentNullException.
        /// </summary>
        public static ResponseCode CreateWithCustomText(ResponseCode code, string customText)
        {
            if (code == null) throw new ArgumentNullException(nameof(code));
            if (string.IsNullOrEmpty(customText)) customText = code.Text;
            return new ResponseCode(code.Code, customText, code.Success);
        }

        /// <summary>
        /// Returns the text, not the code, so string interpolation of an instance shows e.g. "DO
        /// NOT HONOR".
        /// </summary>
        public override string ToString()
        {
            return Text;
        }


        /// <summary>
        /// Returns an unnamed tuple of code then text and never throws. Traces: Get(true, "05",
        /// "x") gives ("00", "TRANSACTION APPROVED"); Get(false, "TM", null) gives ("P3", "USER
        /// CANCEL"); Get(false, "Q1", "BAD") gives ("PT", "Q1 - BAD"); Get(false, "Q1", null) gives
        /// ("PT", "TERMINAL RC - Q1"); Get(false, null, null) gives ("PT", "").
        /// </summary>
        public static (string, string) Get(bool success, string? responseCode, string? responseText)
        {
            // The success flag overrides any code and text passed, so a caller reporting success
            // always gets the approved pair.
            if (success)
                return (RC00Approved.Code, RC00Approved.Text);

            // The null check is needed because Dictionary.ContainsKey throws on a null key; a
            // mapped raw code discards the caller's text entirely, and raw "00" maps to approved
            // even when success is false.
            if (responseCode != null && responseMappings.ContainsKey(responseCode))
                return (responseMappings[responseCode].Code, responseMappings[responseCode].Text);

            // An empty code passes the null check above but fails here, so it is handled like null
            // by the final return.
            if (!string.IsNullOrEmpty(responseCode))
            {
                // The null-conditional length is null for null text, and null > 0 is false, so
                // both null and empty text take the prefix form below.
                if (responseText?.Length > 0)
                    return (RCPTTerminalDefined.Code, responseCode + " - " + responseText);

                return (RCPTTerminalDefined.Code, DefaultResponseTextForUnknownRC + responseCode);
            }
            // Reached only when the code is null or empty; the caller's text is returned as is, or
            // an empty string when it is null.
            return (RCPTTerminalDefined.Code, responseText ?? string.Empty);
        }
    }
}
