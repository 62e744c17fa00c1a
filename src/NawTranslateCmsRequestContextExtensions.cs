/*
 * Extension that looks up a NawTranslation key through the request context's string localizer and
 * returns the text.
 */
using QuaraNo.Cms;
using QuaraNo.NawHelper.Resources;

namespace QuaraNo.NawHelper;

    public static class NawTranslateCmsRequestContextExtensions
    {
        public static string NawTranslate(this CmsRequestContext requestContext, string key)
        {
            return requestContext.StringLocalizer<NawTranslation>()[key];
        }
    }
