/*
 * Maps upload-reference states between the app's enum and the service contract's enum, and turns
 * identifier strings into nullable Guids.
 */
using Calrerix.Forms.Silverlight.Render.FSDesignService;
using System;

namespace Calrerix.Forms.Render.FormServer.Data
{
    internal static class FSConvert
    {
        internal static Silverlight.Render.FSDesignService.UploadReferenceState ToWcf(UploadReferenceState state)
        {
            // Casting through int keeps the numeric value, so both enums must number their members
            // alike; an unmatched value passes through as an undefined member.
            return (Silverlight.Render.FSDesignService.UploadReferenceState)(int)state;
        }

        internal static UploadReferenceState FromWcf(Silverlight.Render.FSDesignService.UploadReferenceState state)
        {
            return (UploadReferenceState)(int)state;
        }

        /// <summary>
        /// Parses Guid if possible.
        /// </summary>
        internal static Guid? TryParseUid(string uid)
        {
            Guid guid;
            if (Guid.TryParse(uid, out guid))
                return guid;
            return null;
        }
    }
}
