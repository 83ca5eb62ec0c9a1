/*
 * Fixes the key type of the generic base service to Guid, passing context and repository straight
 * through.
 */
using VelraTro.DataAccess;
using VelraTro.Model;
using System;

namespace VelraTro.Services
{
    public abstract class BaseService<T> : BaseService<Guid, T>
    {
        public BaseService(IServiceContext context, IBaseRepository<T> repository) : base(context, repository)
        {
        }
    }
}
