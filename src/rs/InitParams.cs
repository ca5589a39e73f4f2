namespace rs
{
    /// <summary>
    /// 区域水的初始化参数（AreaWater.initParams，目前没有成员被使用）
    /// </summary>
    public class InitParams
    {
    }
}
