using System.Windows;

namespace PriroRo.Organizer.Views
{
    // The windows the client registers by name and opens through UIServiceProvider. No view
    // model or content of theirs is in the tree: each is the plainest window of its name.
    public class AddEditLabelView : Window { public AddEditLabelView() { Title = "Add Edit Label"; Width = 480; Height = 360; } }
    public class AboutView : Window { public AboutView() { Title = "About"; Width = 480; Height = 360; } }
    public class ImportDocumentsView : Window { public ImportDocumentsView() { Title = "Import Documents"; Width = 480; Height = 360; } }
    public class AddEditLabelGroupView : Window { public AddEditLabelGroupView() { Title = "Add Edit Label Group"; Width = 480; Height = 360; } }
    public class AllLabelGroupsView : Window { public AllLabelGroupsView() { Title = "All Label Groups"; Width = 480; Height = 360; } }
    public class DeleteDocumentsView : Window { public DeleteDocumentsView() { Title = "Delete Documents"; Width = 480; Height = 360; } }
    public class ScanDocumentView : Window { public ScanDocumentView() { Title = "Scan Document"; Width = 480; Height = 360; } }
    public class OpenPdfDocumentView : Window { public OpenPdfDocumentView() { Title = "Open Pdf Document"; Width = 480; Height = 360; } }
    public class ApplyLabelsView : Window { public ApplyLabelsView() { Title = "Apply Labels"; Width = 480; Height = 360; } }
    public class CropImageView : Window { public CropImageView() { Title = "Crop Image"; Width = 480; Height = 360; } }
    public class OptionsView : Window { public OptionsView() { Title = "Options"; Width = 480; Height = 360; } }
    public class StatusView : Window { public StatusView() { Title = "Status"; Width = 480; Height = 360; } }
    public class BatchEmailView : Window { public BatchEmailView() { Title = "Batch Email"; Width = 480; Height = 360; } }
    public class BatchExportView : Window { public BatchExportView() { Title = "Batch Export"; Width = 480; Height = 360; } }
    public class SelectPrinterView : Window { public SelectPrinterView() { Title = "Select Printer"; Width = 480; Height = 360; } }
    public class ReorderPdfPagesView : Window { public ReorderPdfPagesView() { Title = "Reorder Pdf Pages"; Width = 480; Height = 360; } }
    public class AddPasswordView : Window { public AddPasswordView() { Title = "Add Password"; Width = 480; Height = 360; } }
    public class OcrAndImportDocumentsView : Window { public OcrAndImportDocumentsView() { Title = "Ocr And Import Documents"; Width = 480; Height = 360; } }
    public class OpenOtherDocumentView : Window { public OpenOtherDocumentView() { Title = "Open Other Document"; Width = 480; Height = 360; } }
    public class ReviewPageView : Window { public ReviewPageView() { Title = "Review Page"; Width = 480; Height = 360; } }
    public class ScreenCaptureView : Window { public ScreenCaptureView() { Title = "Screen Capture"; Width = 480; Height = 360; } }
    public class FolderMonitorAddEditView : Window { public FolderMonitorAddEditView() { Title = "Folder Monitor Add Edit"; Width = 480; Height = 360; } }
    public class MergePdfFilesView : Window { public MergePdfFilesView() { Title = "Merge Pdf Files"; Width = 480; Height = 360; } }
    public class AddPdfPasswordView : Window { public AddPdfPasswordView() { Title = "Add Pdf Password"; Width = 480; Height = 360; } }
    public class RemovePdfPasswordView : Window { public RemovePdfPasswordView() { Title = "Remove Pdf Password"; Width = 480; Height = 360; } }
    public class FolderImportView : Window { public FolderImportView() { Title = "Folder Import"; Width = 480; Height = 360; } }
    public class EnterpriseConnectionView : Window { public EnterpriseConnectionView() { Title = "Enterprise Connection"; Width = 480; Height = 360; } }
    public class AllFolderMonitorsView : Window { public AllFolderMonitorsView() { Title = "All Folder Monitors"; Width = 480; Height = 360; } }
    public class OnlineBackupsView : Window { public OnlineBackupsView() { Title = "Online Backups"; Width = 480; Height = 360; } }
    public class VersionCheckInView : Window { public VersionCheckInView() { Title = "Version Check In"; Width = 480; Height = 360; } }
    public class VersionHistoryView : Window { public VersionHistoryView() { Title = "Version History"; Width = 480; Height = 360; } }
    public class CloudConnectionView : Window { public CloudConnectionView() { Title = "Cloud Connection"; Width = 480; Height = 360; } }
    public class AuditLogView : Window { public AuditLogView() { Title = "Audit Log"; Width = 480; Height = 360; } }
}
