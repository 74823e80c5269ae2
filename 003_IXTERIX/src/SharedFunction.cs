namespace IXTERIX {
    /// <summary>
    /// このプロジェクト内の共用関数クラス
    /// </summary>
    class SharedFunction : Common.SharedFunction {
    }
}
