/*
 * Name and UID of a resource group in the JSON form used by the REST services; FromData copies
 * both into a UserResourceGroup and turns null into null.
 */
using Calrerix.Forms.Render.FormServer.Data;

namespace Calrerix.Forms.Render.FormServer.Services.REST.Models
{
    internal sealed class ResGroupStructure
    {
        public string Name { get; set; }
        public string Uid { get; set;}

        internal static UserResourceGroup FromData(ResGroupStructure data)
        {
            if (data != null)
            {
                return new UserResourceGroup
                {
                    Name = data.Name,
                    Uid = data.Uid
                };
            }
            else
            {
                return null;
            }
        }
    }
}
