/*
 * Three-state check value, numbered 0 for checked to 2 for unchecked.
 */
namespace Ellemex.Chameleon.Engine.XmlNodes
{
    enum CheckState
    {
        Checked = 0,
        Semichecked = 1,
        Unchecked = 2
    }
}
