/*
 * Adds nothing to NawRoomModel and only gives the same fields a separate type.
 */
namespace QuaraNo.NawHelper;

public class NawRoomViewModel : NawRoomModel;
