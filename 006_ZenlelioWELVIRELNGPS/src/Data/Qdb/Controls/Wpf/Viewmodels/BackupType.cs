
/*
 * The values start at 1, so default(BackupType), which is 0, matches no named member.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public enum BackupType {
		QdbBackup = 1,
		DfqBackup = 2
	}
}
