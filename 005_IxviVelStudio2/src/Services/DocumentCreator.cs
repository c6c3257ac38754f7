/*
 * Builds a printable WPF FlowDocument that lists a drive's parameters. The document starts with a
 * title, a drive header and a heading naming the comparison baseline. Next comes a table of
 * visible, writable parameters that differ from either the user or the factory defaults. Then
 * there is one headed table per parameter group, listing every visible parameter, and finally
 * optional RTF notes. AddParameterToGroup decides whether each row is emitted and colours changed
 * values. It returns a toggled flag that is threaded through every table in turn, so row shading
 * keeps alternating across tables.
 */
using System.IO;
using System.Linq;
using IxviVelStudio2.Resources.Strings;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;

namespace IxviVelStudio2.Services
{
    public class DocumentCreator : IDocumentCreator
    {
        /// <summary>
        /// Resolved from the running application's resources on every access, so
        /// Application.Current must exist whenever a document is built.
        /// </summary>
        private SolidColorBrush NonFactoryDefaultBrush => (SolidColorBrush)System.Windows.Application.Current.Resources["DifferenceFromFactoryDefaultBrush"];
        private SolidColorBrush NonUserDefaultBrush => (SolidColorBrush)System.Windows.Application.Current.Resources["DifferenceFromUserDefaultBrush"];
        public FlowDocument CreateParameterDocumentFromDrive(IDrive drive, bool isComparingToUserDefault, byte[] noteBytes)
        {
            // At 96 device-independent units per inch, 816 by 1056 is an 8.5 by 11 inch page.
            // Setting ColumnWidth to the page width keeps the flow to a single column.
            var pageSize = new Size(816, 1056);

            var flowDocument = new FlowDocument
            {
                FontFamily = new FontFamily("Arial"),
                FontSize = 12,
                PageHeight = pageSize.Height,
                PageWidth = pageSize.Width,
                ColumnWidth = pageSize.Width
            };

            flowDocument.Blocks.Add(new Paragraph(new Run(AppStrings.ParameterListing)) { FontSize = 24 });
            // Subtitle joining the drive type name, the rating string and the IO version, with a
            // "V" prefix on the version.
            flowDocument.Blocks.Add(new Paragraph(new Run($"{drive.DriveTypeName} {drive.Rating.RatingString} V{drive.IoVersion}")) { FontSize = 20 });

            // This bool will keep track of the background colour of the row groups
            var backgroundAltinator = false;

            // This int will keep track of the parameter group number. Cannot use Enum as this can be overwritten by custom drivers
            var groupNumber = -1;

            // Force line break
            flowDocument.Blocks.Add(new Paragraph(new Run("")));

            // The heading names the baseline that AddParameterToGroup compares against, so it must
            // match the isComparingToUserDefault value passed down below.
            if (isComparingToUserDefault)
            {
                flowDocument.Blocks.Add(new Paragraph(new Run(AppStrings.DiffFromUserDefaults)) { FontSize = 20 });
            }
            else
            {
                flowDocument.Blocks.Add(new Paragraph(new Run(AppStrings.DiffFromFactoryDefaults)) { FontSize = 20 });
            }
            // Force line break
            flowDocument.Blocks.Add(new Paragraph(new Run("")));

            // The first table collects only changed parameters. Its header row is added before any
            // parameter rows so that it stays on top.
            var table = CreateTable(flowDocument);
            var rowGroup = CreateTableRowGroup(table);
            CreateGroupHeader(rowGroup);

            // Before we do the parameter groups add all the parameters which differ from the defaults
            foreach (var parameter in drive.ParameterManager.Parameters.Where(p => p is { IsVisible: true, OwnerGroup.IsVisible: true }))
            {
                // Passing true makes AddParameterToGroup skip read-only and unchanged parameters;
                // skipped parameters leave the shading flag untouched.
                backgroundAltinator = AddParameterToGroup(parameter, backgroundAltinator, rowGroup, true, isComparingToUserDefault);
            }

            // Starting at null forces a table to be created for the first parameter even if its
            // group number equals the initial -1.
            TableRowGroup paramRowGroup = null;
            // Foreach parameter
            foreach (var parameter in drive.ParameterManager.Parameters.Where(p => p is { IsVisible: true, OwnerGroup.IsVisible: true }))
            {
                // A new heading and table are started whenever the group number changes between
                // consecutive parameters. Parameters therefore need to arrive ordered by group, or
                // a group is split into several tables with repeated headings.
                if (parameter.GroupNumber != groupNumber || paramRowGroup == null)
                {
                    groupNumber = parameter.GroupNumber;

                    // Force line break
                    flowDocument.Blocks.Add(new Paragraph(new Run("")));

                    // The filter's OwnerGroup.IsVisible pattern only matches a non-null
                    // OwnerGroup, so dereferencing it here is covered.
                    flowDocument.Blocks.Add(new Paragraph(new Run(parameter.OwnerGroup!.Description)) { FontSize = 24 });
                    // Force line break
                    flowDocument.Blocks.Add(new Paragraph(new Run("")));

                    var paramTable = CreateTable(flowDocument);
                    paramRowGroup = CreateTableRowGroup(paramTable);
                    CreateGroupHeader(paramRowGroup);
                }

                // Passing false lists every visible parameter, including read-only and default
                // ones, while non-default values are still coloured.
                backgroundAltinator = AddParameterToGroup(parameter, backgroundAltinator, paramRowGroup!, false, isComparingToUserDefault);
            }

            // Notes are optional. When present, the bytes are parsed as RTF into an empty
            // paragraph through a TextRange spanning it.
            if (noteBytes != null)
            {
                flowDocument.Blocks.Add(new Paragraph());
                flowDocument.Blocks.Add(new Paragraph(new Run(AppStrings.UserNotes)) { FontSize = 20 });

                var paragraph = new Paragraph();
                flowDocument.Blocks.Add(paragraph);

                var textRange = new TextRange(paragraph.ContentStart, paragraph.ContentEnd);

                using var ms = new MemoryStream(noteBytes);
                // The MemoryStream is disposed at the end of this if block, after Load has read
                // it.
                textRange.Load(ms, DataFormats.Rtf);
            }

            return flowDocument;
        }
        /// <summary>
        /// Returns the shading flag to use for the next call. The flag is unchanged when the
        /// parameter is skipped and inverted when a row is added.
        /// </summary>
        private bool AddParameterToGroup(IParameter parameter, bool backgroundAltinator, TableRowGroup defaultRowGroup, bool isShowingOnlyChangeFromDefault, bool isComparingToUserDefault)
        {
            // Built before the skip checks so that the difference colour can be applied to it.
            var valueParagraph = CreateValueParagraph(parameter);

            // If is read only and we are doing differences only return
            if (parameter.IsReadOnly)
            {
                // Read-only parameters are left out of the differences table only; the per-group
                // tables still show them.
                if (isShowingOnlyChangeFromDefault)
                {
                    return backgroundAltinator;
                }
            }

            // We are changing direction and needing a slightly different check
            if (isComparingToUserDefault)
            {
                // Against user defaults, a changed value gets the user-difference brush; an
                // unchanged one is skipped only in the differences table.
                if (!parameter.IsUserDefault)
                {
                    valueParagraph.Foreground = this.NonUserDefaultBrush;
                }
                else if (isShowingOnlyChangeFromDefault)
                {
                    // Is user default and doing differences only so skip
                    return backgroundAltinator;
                }
            }
            else
            {
                // Same rule against factory defaults, using the factory-difference brush.
                if (!parameter.IsFactoryDefault)
                {
                    valueParagraph.Foreground = this.NonFactoryDefaultBrush;
                }
                else if (isShowingOnlyChangeFromDefault)
                {
                    // Is factory default and doing differences only so skip
                    return backgroundAltinator;
                }
            }



            // Toggled before building the row. Starting from false, the first added row gets true
            // and is transparent, and the second gets false and is grey.
            backgroundAltinator = !backgroundAltinator;

            var tableRow = CreateTableRow(backgroundAltinator, parameter, valueParagraph);

            defaultRowGroup.Rows.Add(tableRow);
            return backgroundAltinator;
        }
        private static void CreateGroupHeader(TableRowGroup rowGroup)
        {
            // Dark blue header with white text. The column order matches the cells added in
            // CreateTableRow.
            var headerRow = new TableRow { Background = Brushes.DarkBlue };

            headerRow.Cells.Add(new TableCell(new Paragraph(new Run(AppStrings.Column_ID)) { Foreground = Brushes.White }));
            headerRow.Cells.Add(new TableCell(new Paragraph(new Run(AppStrings.Column_Description)) { Foreground = Brushes.White }));
            headerRow.Cells.Add(new TableCell(new Paragraph(new Run(AppStrings.Column_Value)) { Foreground = Brushes.White }));

            rowGroup.Rows.Add(headerRow);
        }
        private Table CreateTable(FlowDocument flowDocument)
        {
            var table = new Table();
            flowDocument.Blocks.Add(table);

            // Should be large enough to hold a 6-digit hex value
            table.Columns.Add(new TableColumn { Width = new GridLength(50) });
            // Together with the 50-unit ID column, the table is 600 units wide, inside the
            // 816-unit page.
            table.Columns.Add(new TableColumn { Width = new GridLength(300) });
            table.Columns.Add(new TableColumn { Width = new GridLength(250) });

            return table;
        }
        private TableRowGroup CreateTableRowGroup(Table table)
        {
            var rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);

            return rowGroup;
        }
        /// <summary>
        /// A binary parameter gives its display value followed by one "Caption = Value" line per
        /// bit. For example, a display value of 0x05 with bits A=1 and B=0 becomes three lines:
        /// "0x05", "A = 1", "B = 0". Other parameters give the display value, plus a space and the
        /// units when units are non-empty.
        /// </summary>
        private Paragraph CreateValueParagraph(IParameter parameter)
        {
            string paragraphText;

            if (parameter is BinaryParameter binaryParameter)
            {
                // Add the value
                var sb = new System.Text.StringBuilder(parameter.DisplayValue);
                sb.AppendLine();

                // Add the bit list
                foreach (var bitValue in binaryParameter.Bits)
                {
                    sb.Append(bitValue.Caption);
                    sb.Append(" = ");
                    sb.Append(bitValue.Value);
                    sb.AppendLine();
                }

                // TrimEnd removes the newline appended after the last bit, so no empty trailing
                // line is rendered.
                paragraphText = sb.ToString().TrimEnd();
            }
            else
            {
                var sb = new System.Text.StringBuilder(parameter.DisplayValue);

                if (!string.IsNullOrEmpty(parameter.Units))
                {
                    sb.Append(' ');
                    sb.Append(parameter.Units);
                }

                paragraphText = sb.ToString();
            }

            var valueParagraph = new Paragraph();

            // Split on a line break and use a LineBreak element to preserve the new line
            var lines = paragraphText.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None);

            // Each Environment.NewLine-separated piece becomes its own Run, with LineBreak
            // elements only between pieces; three lines yield three Runs and two LineBreaks.
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                valueParagraph.Inlines.Add(new Run(line));

                // Only add line breaks between lines, not at the end
                if (i < lines.Length - 1)
                {
                    valueParagraph.Inlines.Add(new LineBreak());
                }
            }

            return valueParagraph;
        }
        private TableRow CreateTableRow(bool backgroundAltinator, IParameter parameter, Paragraph valueParagraph)
        {
            // A true flag gives a transparent row and a false flag a light grey (217,217,217) one,
            // with a new brush created per row.
            var row = new TableRow
            {
                Background = backgroundAltinator
                    ? Brushes.Transparent
                    : new SolidColorBrush(Color.FromRgb(217, 217, 217))
            };

            // The cells are ID, description, then value, matching the header order from
            // CreateGroupHeader.
            row.Cells.Add(new TableCell(new Paragraph(new Run(parameter.ParameterId))));
            row.Cells.Add(new TableCell(new Paragraph(new Run(parameter.Description))));
            row.Cells.Add(new TableCell(valueParagraph));

            return row;
        }
    }
}
