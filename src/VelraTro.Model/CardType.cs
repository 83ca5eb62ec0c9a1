namespace VelraTro.Model
{
    /// <summary>
    /// 证件类型 / Identity card type
    /// </summary>
    public enum CardType : sbyte
    {
    }
}
