/*
 * Gives an enum-like type a read-write Custom string.
 */
namespace ProjectGenerator.Independent {
    public interface ICustomEnum {
        string Custom { get; set; }
    }
}
