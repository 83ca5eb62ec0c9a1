/*
 * Fixes the base service's key type to Guid, so derived services name only the type T.
 */
using DotNetCore.CAP;
using VelraTro.DataAccess;
using VelraTro.IdentityModel.Tokens;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace VelraTro.Services
{
    public abstract class GeneralService<T> : GeneralService<Guid, T>
    {
        /// <summary>
        /// Hands both arguments unchanged to the base constructor.
        /// </summary>
        public GeneralService(IServiceProvider provider, IBaseRepository<T> repository) : base(provider, repository)
        {

        }
    }
}
