/*
 * Broadcasting-namespace subclass that adds nothing and inherits every member of the common
 * Constz.
 */
using System.Windows;
using System.Windows.Controls;


namespace IXTERIX.Broadcasting {
    class Constz : IXTERIX.Common.Constz {

    }
}
