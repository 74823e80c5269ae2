using IXTERIX.Exceptions;

namespace IXTERIX {

    /// <summary>
    /// このプロジェクト内の定数クラス
    /// </summary>
    class Constz : Common.Constz {
    }
}
