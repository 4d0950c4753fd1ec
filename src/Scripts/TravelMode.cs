namespace Const
{
    /// <summary>
    /// 矢の移動モード。プレイヤーレベル（0～2）と対応する
    /// </summary>
    public enum TravelMode
    {
        People = 0,    // Lv0
        Car = 1,       // Lv1
        Spaceship = 2  // Lv2
    }
}
