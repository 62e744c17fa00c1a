/*
 * Naw-specific thread context type; it adds no members to MessageThreadContext.
 */
using QuaraNo.Cms.Messaging;
using QuaraNo.Cms.Session;

namespace QuaraNo.NawHelper.Thread;
    public class NawMessageThreadContext : MessageThreadContext
    {
    }
