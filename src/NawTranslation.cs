/*
 * Translation keys for naw fields and error messages, held as string constants so callers can pass
 * a named key, for example to NawTranslate, instead of a literal. Lookups use each constant's
 * value, not its name, so several constants share one key and a name may differ from its key.
 */
namespace QuaraNo.NawHelper;
public class NawTranslation
{
    public const string NawBirthday = "naw_birthday";
    public const string NawBirthplace = "naw_birthplace";
    public const string NawId = "naw_id";
    public const string NawName = "naw_name";
    public const string NawCity = "naw_city";
    public const string NawNawtype = "naw_nawtype";
    public const string NawPkHistory = "naw_pk_history";
    public const string NawCreditorNumber = "naw_creditor_number";
    public const string NawCustomerNumber = "naw_customer_number";
    public const string NawSurname = "naw_surname";
    public const string NawPrefix = "naw_prefix";
    public const string NawFirstNames = "naw_firstnames";
    public const string NawNickname = "naw_nickname";
    public const string NawInitials = "naw_initials";
    public const string NawAddress = "naw_address";
    public const string NawAddress1 = "naw_address1";
    public const string NawAddress2 = "naw_address2";
    public const string NawZipcode = "naw_zipcode";
    public const string NawState = "naw_state";
    /// <summary>
    /// NawFkIso3166 and NawCountry share the key naw_land and so resolve to the same text.
    /// </summary>
    public const string NawFkIso3166 = "naw_land";
    public const string NawCountry = "naw_land";
    /// <summary>
    /// LunchPreferences has no Naw prefix in its name, but its key does.
    /// </summary>
    public const string LunchPreferences = "naw_lunch_preference";
    public const string NawPoAddress = "naw_po_address";
    public const string NawPoZipcode = "naw_po_zipcode";
    public const string NawPoCity = "naw_po_city";
    public const string NawFkPoIso3166 = "naw_po_land";
    /// <summary>
    /// The key here differs from the name: NawPhone looks up naw_telefoonnummer, as NawMobile and
    /// NawPhoneFax below look up naw_mobielnummer and naw_faxnummer.
    /// </summary>
    public const string NawPhone = "naw_telefoonnummer";
    public const string NawRole = "naw_role";
    public const string NawMobile = "naw_mobielnummer";
    public const string NawPhoneFax = "naw_faxnummer";
    public const string NawInvoiceEmail = "naw_email_invoice";
    public const string NawDefaultEmail = "naw_email_default";
    public const string NawGender = "naw_gender";
    public const string NawSalutation = "naw_salutation";
    public const string NawWebsite = "naw_website";
    public const string NawTaxNumber = "naw_taxnumber";
    public const string NawChamberOfCommerce = "naw_chamber_of_commerce";
    public const string NawIban = "naw_iban";
    public const string NawBic = "naw_bic";
    public const string NawInactive = "naw_inactive";
    /// <summary>
    /// Both birth-country constants resolve to naw_birthcountry.
    /// </summary>
    public const string NawFkBirthCountry = "naw_birthcountry";
    public const string NawBirthCountry = "naw_birthcountry";
    public const string NawHasBirthDay = "naw_has_birthday";
    public const string NawCompanies = "naw_companies";
    public const string NawTags = "naw_tags";
    public const string NawEmailAddress = "naw_email_address";
    public const string NawEmailAddresses = "naw_email_addresses";
    public const string NawAddresses = "naw_addresses";
    /// <summary>
    /// NawSearchEmailAddresses reuses the key of NawEmailAddresses, so search and display show the
    /// same text.
    /// </summary>
    public const string NawSearchEmailAddresses = "naw_email_addresses";
    public const string NawComment = "naw_comment";
    public const string NawDiplomas = "naw_diplomas";
    public const string NawCandidateNumbers = "naw_candidatenumbers";
    public const string NawCompanyRelationRole = "naw_company_relation_role";
    public const string NawCompanyRelation = "naw_company_relation";
    /// <summary>
    /// These two values must match the resource keys letter for letter, including the spelling
    /// prefered; the constant names can change freely.
    /// </summary>
    public const string NawCompanyRelationFkPreferredEmail = "naw_company_relation_prefered_email";
    public const string NawCompanyRelationFkPreferredPhone = "naw_company_relation_prefered_phone";
    public const string NawSource = "naw_source";
    public const string NawQuery = "naw_query";
    public const string NawShowInactive = "naw_show_inactive";
    public const string NawSelected = "naw_selected";

    /// <summary>
    /// Error-message keys, without the naw_ prefix that the field keys carry.
    /// </summary>
    public const string ErrorInvalidIban = "error_invalid_iban";
    public const string ErrorInvalidPhonenumber = "error_invalid_phonenumber";
    public const string ErrorFieldRequired = "error_field_required";
    public const string ErrorInvalidEmail = "error_invalid_email";
}
