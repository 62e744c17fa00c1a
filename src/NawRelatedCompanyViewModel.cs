/*
 * Adds no members; it exposes NawRelatedCompanyModel under a separate type name.
 */
using QuaraNo.Cms;
using QuaraNo.Cms.Iso3166;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Validation;
using QuaraNo.NawHelper.Entities;

namespace QuaraNo.NawHelper
{
    public class NawRelatedCompanyViewModel : NawRelatedCompanyModel
    {

    }
}
