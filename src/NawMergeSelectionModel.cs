/*
 * Reuses every NawAutoloadModel.NawFilter field and adds no members.
 */
namespace QuaraNo.NawHelper;

public class NawMergeSelectionModel : NawAutoloadModel.NawFilter;
