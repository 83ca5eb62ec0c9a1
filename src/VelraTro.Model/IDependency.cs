namespace VelraTro.Model
{
    /// <summary>
    /// 依赖注入标记接口 / Dependency injection marker
    /// </summary>
    public interface IDependency
    {
    }
}
