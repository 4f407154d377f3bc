/*
 * Issues a user-defined variable can have, from missing or invalid parts to references and
 * duplicates.
 */
namespace Zenlelio.WELVIREL.Globals {
	public enum UserdefinedSystemVarIssueState {
		None,
		NoVariableName,
		NoExpression,
		InvalidVariableName,
		InvalidExpression,
		SelfReference,
		CyclicReference,
		DuplicateVariableName,
		DuplicateExpression
	}
}
