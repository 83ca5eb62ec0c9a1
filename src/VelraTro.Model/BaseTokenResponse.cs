namespace VelraTro.Model
{
    /// <summary>
    /// 令牌响应基类 / Base class of the token that a sign-in gives
    /// </summary>
    public abstract class BaseTokenResponse
    {
    }
}
