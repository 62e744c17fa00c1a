/*
 * Adds nothing to NawPhonenumberModel and only gives the same fields a separate type.
 */
namespace QuaraNo.NawHelper;

public class NawPhonenumberViewModel : NawPhonenumberModel;
