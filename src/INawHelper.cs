using System;
using System.Collections.Generic;
using QuaraNo.Cms;
using QuaraNo.Cms.Entities;
using QuaraNo.NawHelper.Entities;
using QuaraNo.Orm.Entities;

#nullable enable

namespace QuaraNo.NawHelper
{
    /// <summary>
    /// Service for the contact and organisation register. Overloads that take an EntityHelper run
    /// on the caller's connection. The other overloads manage their own.
    /// </summary>
    public interface INawHelper
    {
        List<INawModel> GetOverview(CmsRequestContext request, NawAutoloadModel pager);
        List<NawCustomerExportModel> OverviewCustomers(iPagerModel pager);

        List<INawModel> GetAllActiveForIndexing();

        List<INawModel> GetNawDetailsByEmail(EntityHelper entityHelper, string email);

        /// <summary>
        /// Returns null when no record is found for the id.
        /// </summary>
        INawModel? GetDetails(uint? fkNaw);
        INawModel? GetDetails(EntityHelper entityHelper, uint? fkNaw);

        INawModel? GetDetailsSearch(EntityHelper entityHelper, uint? fkNaw);
        /// <summary>
        /// Get NAW email information
        /// </summary>
        /// <param name="entityHelper"></param>
        /// <param name="fkNaw"></param>
        List<NawEmailModel> GetNawEmailDetails(EntityHelper entityHelper, uint fkNaw);

        /// <summary>
        /// Function to validate and normalize the phonenumber into digits-only.
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        string? ValidateAndNormalizePhonenumber(string? phoneNumber);

        /// <summary>
        /// Checks if the given creditor number is available for the supplied NAW.
        /// </summary>
        /// <param name="entityHelper"></param>
        /// <param name="fkNaw">Null or empty when checking for new</param>
        /// <param name="creditorNumber"></param>
        /// <returns>true when it exists and false when it is available.</returns>
        bool CreditorNumberExists(EntityHelper entityHelper, uint? fkNaw, uint? creditorNumber);

        /// <summary>
        /// Checks if the given debitor number is available for the supplied NAW.
        /// </summary>
        /// <param name="entityHelper"></param>
        /// <param name="fkNaw">Null or empty when checking for new</param>
        /// <param name="customerNumber"></param>
        /// <returns>true when it exists and false when it is available.</returns>
        bool CustomerNumberExists(EntityHelper entityHelper, uint? fkNaw, uint? customerNumber);

        /// <summary>
        /// Save NAW
        /// </summary>
        /// <param name="requestContext"></param>
        /// <param name="naw"></param>
        INawModel Save(CmsRequestContext requestContext, INawModel naw);

        /// <summary>
        /// Save NAW
        /// </summary>
        /// <param name="requestContext"></param>
        /// <param name="entityHelper"></param>
        /// <param name="naw"></param>
        INawModel Save(CmsRequestContext requestContext, EntityHelper entityHelper, INawModel naw);

        /// <summary>
        /// Save NAW
        /// </summary>
        /// <param name="requestContext"></param>
        /// <param name="entityHelper"></param>
        /// <param name="model"></param>
        /// <param name="source"></param>
        INawModel Save(CmsRequestContext requestContext, EntityHelper entityHelper, INawModel model, string source);

        /// <summary>
        /// Searches for a NAW based on query.
        /// </summary>
        /// <param name="query">Search query</param>
        List<INawModel> Search(string query);

        /// <summary>
        /// Searches for a NAW based on query and maps it to the requested model.
        /// </summary>
        /// <param name="query">Search query</param>
        List<M> Search<M>(string query) where M : INawModel;
        /// <summary>
        /// Convert a search query to a model.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        INawModel SearchQueryToModel(string query);
        /// <summary>
        /// Queries the lucene index for matching NAW.
        /// </summary>
        /// <param name="queryModel">Model with the values to match.</param>
        /// <returns></returns>
        List<INawModel> QueryIndex(INawModel queryModel);

        /// <summary>
        /// Add NAW 'NOT EQUAL'
        /// </summary>
        /// <param name="entityHelper"></param>
        /// <param name="fkNawLeft"></param>
        /// <param name="fkNawRight"></param>
        bool AddNotEqual(EntityHelper entityHelper, uint? fkNawLeft, uint? fkNawRight);

        /// <summary>
        /// Counterpart of AddNotEqual. Both ids are nullable, like in AddNotEqual.
        /// </summary>
        bool IsMarkedAsEqual(EntityHelper entityHelper, uint? fkNawLeft, uint? fkNawRight);

        /// <summary>
        /// get NAW matches
        /// </summary>
        List<NawDuplicationModel> MatchNames(NawAutoloadModel pager);

        /// <summary>
        /// Combines two models into one. MergeFinal takes the chosen result plus the records merged
        /// into it, and can return null.
        /// </summary>
        INawModel Merge(INawModel naw1, INawModel naw2);

        INawModel? MergeFinal(EntityHelper entityHelper, CmsRequestContext requestContext, INawModel model, List<SimpleNawModel> mergeNaw);

        /// <summary>
        /// Source labels by id.
        /// </summary>
        Dictionary<uint, string> CacheSource { get; }

        /// <summary>
        /// SetMutation records the given mutation type for one record on the caller's connection.
        /// </summary>
        void ForceMutationUpdate(CmsRequestContext requestContext, INawModel updateModel);

        void SetMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkSrvNaw, TypeOfMutation mutation);

        List<NawCompanyRelatedProjectorModel> OverviewContacts(CmsRequestContext requestContext, NawContactAutoloadModel pager);

        NawCompanyRelatedProjectorModel ContactDetails(CmsRequestContext requestContext, uint fkContact);

        bool ContactRemove(CmsRequestContext RequestContext, NawCompanyRelatedModel model);

        NawCompanyRelatedModel? ContactUpdate(CmsRequestContext RequestContext, NawCompanyRelatedModel model);

        List<NawRoomModel> CompanyRoomsOverview(uint fkSrvNaw);

        List<NawRoomModel> CompanyRoomsOverview(EntityHelper entityHelper, uint fkSrvNaw);

        NawRoomModel CompanyRoomSave(CmsRequestContext requestContext, NawRoomModel model);

        bool CompanyRoomDelete(CmsRequestContext requestContext, NawRoomModel model);

    }
}
