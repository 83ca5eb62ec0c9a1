namespace VelraTro.Services
{
    /// <summary>
    /// 订阅服务接口 / Subscriber service
    /// </summary>
    public interface IBaseSubscriberService
    {
    }
}
