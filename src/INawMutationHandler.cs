using System;
using System.Collections.Generic;
using QuaraNo.Cms;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.NawHelper.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper
{
    /// <summary>
    /// T needs a parameterless constructor so ReadIndex can create result models.
    /// </summary>
    public interface INawMutationHandler<T>: IMutationHandlerItem where T :
        INawModel, new()
    {
        /// <summary>
        /// Attempt to delete all mutations for this NAW because the NAW was deleted.
        /// </summary>
        /// <param name="fkNaw">Naw id</param>
        void DeleteNaw(uint fkNaw);
        /// <summary>
        /// Called when a NAW has been updated. Updates the NAW mutation log
        /// </summary>
        /// <param name="requestContext">This should *always* be the Cms user</param>
        /// <param name="fkNaw">Naw Index</param>
        /// <returns></returns>
        bool HandleNawMutation(CmsRequestContext requestContext, uint fkNaw);
        /// <summary>
        /// Called when a NAW has been updated. Updates the NAW mutation log
        /// </summary>
        /// <param name="requestContext">This should *always* be the Cms user</param>
        /// <param name="entityHelper">active connection</param>
        /// <param name="fkNaw">Naw index</param>
        /// <returns></returns>
        bool HandleNawMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkNaw);

        /// <summary>
        /// Reads the mutations index and see which NAW was changed since the index was last updated.
        /// </summary>
        /// <returns></returns>
        List<T> ReadIndex();
    }
}
