using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace QuaraNo.NawHelper.Resources;

    public class NawTranslation
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal NawTranslation()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("QuaraNo.NawHelper.Resources.NawTranslation", typeof(NawTranslation).Assembly);
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string naw_address => ResourceManager.GetString("naw_address", resourceCulture);
        public static string naw_address1 => ResourceManager.GetString("naw_address1", resourceCulture);
        public static string naw_address2 => ResourceManager.GetString("naw_address2", resourceCulture);
        public static string naw_birthcountry => ResourceManager.GetString("naw_birthcountry", resourceCulture);
        public static string naw_birthday => ResourceManager.GetString("naw_birthday", resourceCulture);
        public static string naw_birthplace => ResourceManager.GetString("naw_birthplace", resourceCulture);
        public static string naw_candidatenumbers => ResourceManager.GetString("naw_candidatenumbers", resourceCulture);
        public static string naw_chamber_of_commerce => ResourceManager.GetString("naw_chamber_of_commerce", resourceCulture);
        public static string naw_city => ResourceManager.GetString("naw_city", resourceCulture);
        public static string naw_comment => ResourceManager.GetString("naw_comment", resourceCulture);
        public static string naw_companies => ResourceManager.GetString("naw_companies", resourceCulture);
        public static string naw_creditor_number => ResourceManager.GetString("naw_creditor_number", resourceCulture);
        public static string naw_customer_number => ResourceManager.GetString("naw_customer_number", resourceCulture);
        public static string naw_diplomas => ResourceManager.GetString("naw_diplomas", resourceCulture);
        public static string naw_email_address => ResourceManager.GetString("naw_email_address", resourceCulture);
        public static string naw_email_addresses => ResourceManager.GetString("naw_email_addresses", resourceCulture);
        public static string naw_email_default => ResourceManager.GetString("naw_email_default", resourceCulture);
        public static string naw_email_invoice => ResourceManager.GetString("naw_email_invoice", resourceCulture);
        public static string naw_faxnummer => ResourceManager.GetString("naw_faxnummer", resourceCulture);
        public static string naw_firstnames => ResourceManager.GetString("naw_firstnames", resourceCulture);
        public static string naw_gender => ResourceManager.GetString("naw_gender", resourceCulture);
        public static string naw_has_birthday => ResourceManager.GetString("naw_has_birthday", resourceCulture);
        public static string naw_iban => ResourceManager.GetString("naw_iban", resourceCulture);
        public static string naw_id => ResourceManager.GetString("naw_id", resourceCulture);
        public static string naw_inactive => ResourceManager.GetString("naw_inactive", resourceCulture);
        public static string naw_initials => ResourceManager.GetString("naw_initials", resourceCulture);
        public static string naw_land => ResourceManager.GetString("naw_land", resourceCulture);
        public static string naw_mobielnummer => ResourceManager.GetString("naw_mobielnummer", resourceCulture);
        public static string naw_name => ResourceManager.GetString("naw_name", resourceCulture);
        public static string naw_nawtype => ResourceManager.GetString("naw_nawtype", resourceCulture);
        public static string naw_nickname => ResourceManager.GetString("naw_nickname", resourceCulture);
        public static string naw_pk_history => ResourceManager.GetString("naw_pk_history", resourceCulture);
        public static string naw_prefix => ResourceManager.GetString("naw_prefix", resourceCulture);
        public static string naw_salutation => ResourceManager.GetString("naw_salutation", resourceCulture);
        public static string naw_state => ResourceManager.GetString("naw_state", resourceCulture);
        public static string naw_surname => ResourceManager.GetString("naw_surname", resourceCulture);
        public static string naw_tags => ResourceManager.GetString("naw_tags", resourceCulture);
        public static string naw_taxnumber => ResourceManager.GetString("naw_taxnumber", resourceCulture);
        public static string naw_telefoonnummer => ResourceManager.GetString("naw_telefoonnummer", resourceCulture);
        public static string naw_website => ResourceManager.GetString("naw_website", resourceCulture);
        public static string naw_zipcode => ResourceManager.GetString("naw_zipcode", resourceCulture);
        public static string subscription_candidate => ResourceManager.GetString("subscription_candidate", resourceCulture);
        public static string subscription_candidate_nr => ResourceManager.GetString("subscription_candidate_nr", resourceCulture);
        public static string subscription_name => ResourceManager.GetString("subscription_name", resourceCulture);
        public static string subscription_name_extended => ResourceManager.GetString("subscription_name_extended", resourceCulture);
        public static string naw_company_relation => ResourceManager.GetString("naw_company_relation", resourceCulture);
        public static string naw_company_relation_role => ResourceManager.GetString("naw_company_relation_role", resourceCulture);
        public static string naw_company_relation_prefered_email => ResourceManager.GetString("naw_company_relation_prefered_email", resourceCulture);
        public static string naw_company_relation_prefered_phone => ResourceManager.GetString("naw_company_relation_prefered_phone", resourceCulture);
        public static string cart_naw_department => ResourceManager.GetString("cart_naw_department", resourceCulture);
        public static string naw_query => ResourceManager.GetString("naw_query", resourceCulture);
        public static string naw_source => ResourceManager.GetString("naw_source", resourceCulture);
        public static string naw_show_inactive => ResourceManager.GetString("naw_show_inactive", resourceCulture);
        public static string naw_selected => ResourceManager.GetString("naw_selected", resourceCulture);
        public static string error_invalid_phonenumber => ResourceManager.GetString("error_invalid_phonenumber", resourceCulture);
        public static string error_field_required => ResourceManager.GetString("error_field_required", resourceCulture);
        public static string error_invalid_email => ResourceManager.GetString("error_invalid_email", resourceCulture);
    }
