/*
 * Builds a PDF summary of imported orders, starting each order on a new page. Generate opens an
 * iText document on the caller's stream and hands each model to AddOrder. AddOrder stacks the
 * sections in a fixed order: header, status tiles, payment and review, billing and shipping,
 * items, totals, checkout attributes and shipments. Each section is built from the shared helpers
 * Grid, Cell, FixCell, AsCell, Block and Pair, so every table follows the same padding, alignment
 * and run direction. The fonts and alignment values are fixed in the constructor and stay the same
 * for every order in the run.
 */
using MelveVo.Plugin.Misc.BulkOrderProcessing.Domain;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Nop.Core.Domain.Payments;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Services.Pdf
{
    /// <summary>
    /// Lays out the summaries of freshly imported orders
    /// (per-order header, statuses, payment details, addresses, items, totals, shipments).
    /// </summary>
    public class BulkOrderInfoDocument
    {
        /// <summary>
        /// Orders in output order; the list is enumerated once per Generate call.
        /// </summary>
        private readonly IList<BulkOrderInfoModel> _orders;
        private readonly BulkOrderInfoTexts _texts;
        private readonly Rectangle _pageSize;
        /// <summary>
        /// Run direction applied to the writer and to every table and cell, so RTL text flows
        /// correctly in each one.
        /// </summary>
        private readonly int _runDirection;
        /// <summary>
        /// Reading-side alignment: left for LTR, right for RTL. Most text cells use it by default.
        /// </summary>
        private readonly int _horizontalAlign;
        /// <summary>
        /// Opposite of _horizontalAlign. Used for amounts, the title block and the totals table so
        /// they sit on the far side in either direction.
        /// </summary>
        private readonly int _alignOpposite;
        /// <summary>
        /// Already formatted by the caller; it is shown only when not null or empty.
        /// </summary>
        private readonly string? _printedOn;

        /// <summary>
        /// Fixed RGB inks for the whole document: dark body text, muted labels, light borders and
        /// header fill, and green, red and amber status colors.
        /// </summary>
        private static readonly BaseColor _dark = new(33, 37, 41);
        private static readonly BaseColor _muted = new(108, 117, 125);
        private static readonly BaseColor _border = new(206, 212, 218);
        private static readonly BaseColor _headBack = new(233, 236, 239);
        private static readonly BaseColor _ok = new(25, 135, 84);
        private static readonly BaseColor _bad = new(200, 35, 51);
        private static readonly BaseColor _warn = new(154, 103, 0);

        /// <summary>
        /// Font variants derived from one base face and size in the constructor, so all sizes stay
        /// in proportion.
        /// </summary>
        private readonly Font _text;
        private readonly Font _bold;
        private readonly Font _small;
        private readonly Font _tiny;
        private readonly Font _largeBold;
        private readonly Font _titleFont;
        private readonly Font _heading;

        /// <param name="orders">Orders to lay out, one per page, in the given order.</param>
        /// <param name="texts">Localized labels.</param>
        /// <param name="font">Base font face and size.</param>
        /// <param name="pageSize">Page size.</param>
        /// <param name="rtl">True for RTL languages.</param>
        /// <param name="printedOn">Already localized timestamp string, or null.</param>
        public BulkOrderInfoDocument(IList<BulkOrderInfoModel> orders, BulkOrderInfoTexts texts, Font font,
            Rectangle pageSize, bool rtl, string? printedOn)
        {
            // Null checks are done here, so the builders can use _orders and _texts without
            // checking them.
            _orders = orders ?? throw new ArgumentNullException(nameof(orders));
            _texts = texts ?? throw new ArgumentNullException(nameof(texts));
            _pageSize = pageSize;
            // The three direction-dependent values are fixed together from one flag so they always
            // agree.
            _runDirection = rtl
                ? PdfWriter.RUN_DIRECTION_RTL
                : PdfWriter.RUN_DIRECTION_LTR;
            _horizontalAlign = rtl
                ? Element.ALIGN_RIGHT
                : Element.ALIGN_LEFT;
            _alignOpposite = rtl
                ? Element.ALIGN_LEFT
                : Element.ALIGN_RIGHT;
            _printedOn = printedOn;

            // Only the underlying base font is taken from the caller's font; size, style and color
            // are set again below.
            var baseFont = font.GetCalculatedBaseFont(false);
            // A positive size is clamped to 7–12 points and a zero or negative size falls back to
            // 9. For example, 14 becomes 12 and 5 becomes 7.
            var size = font.Size > 0
                ? Math.Clamp(font.Size, 7, 12)
                : 9;

            // With a size of 9: text and bold are 9, small and tiny are 8, large bold is 10,
            // heading is 11 and title is 16.
            _text = new Font(baseFont, size, Font.NORMAL, _dark);
            _bold = new Font(baseFont, size, Font.BOLD, _dark);
            _small = new Font(baseFont, size - 1, Font.NORMAL, _dark);
            _tiny = new Font(baseFont, size - 1, Font.NORMAL, _muted);
            _largeBold = new Font(baseFont, size + 1, Font.BOLD, _dark);
            _titleFont = new Font(baseFont, size + 7, Font.BOLD, _dark);
            _heading = new Font(baseFont, size + 2, Font.BOLD, _muted);
        }

        /// <summary>
        /// Copy of the font with a different ink color.
        /// </summary>
        private Font WithColor(Font font, BaseColor color)
            => new(font.BaseFont, font.Size, font.Style, color);

        /// <summary>
        /// Creates a borderless cell for the phrase with the module's shared paddings and direction.
        /// </summary>
        private PdfPCell FixCell(Phrase phrase, int? align = null)
        {
            // Horizontal padding is zero so text lines up with the edges of its enclosing table,
            // while the top and bottom padding keep lines apart.
            var cell = new PdfPCell(phrase)
            {
                Border = Rectangle.NO_BORDER,
                HorizontalAlignment = align ?? _horizontalAlign,
                RunDirection = _runDirection,
                PaddingLeft = 0,
                PaddingRight = 0,
                PaddingTop = 1,
                PaddingBottom = 2
            };

            // Leading is set as a multiple of the font size (1.25×) with no fixed part, so line
            // spacing scales with each font.
            cell.SetLeading(0, 1.25f);

            return cell;
        }

        /// <summary>
        /// Creates a borderless text cell with the module's shared paddings and direction.
        /// </summary>
        private PdfPCell Cell(string text, Font font, int? align = null)
            => FixCell(new Phrase(text ?? string.Empty, font), align);

        /// <summary>
        /// Wraps a whole table as a borderless cell (column of the outer grid).
        /// </summary>
        private PdfPCell AsCell(PdfPTable tbl)
        {
            // Zero padding and no border let a nested table fill its grid column exactly. Callers
            // add borders or padding afterwards when they need them.
            return new PdfPCell(tbl) { Border = Rectangle.NO_BORDER, RunDirection = _runDirection, Padding = 0 };
        }

        /// <summary>
        /// Full-width table; the widths apply only when one is given per column.
        /// </summary>
        private PdfPTable Grid(int columns, params float[] widths)
        {
            // Every grid spans the full width available to it, so nested grids fill their parent
            // cell. Callers may narrow it, as OrderTotals does.
            var table = new PdfPTable(columns)
            {
                WidthPercentage = 100,
                RunDirection = _runDirection,
                HorizontalAlignment = _horizontalAlign
            };

            // Widths are relative weights. For example, Grid(2, 3, 2) splits into 60% and 40%. A
            // call with no widths, or with a count that does not match the columns, keeps iText's
            // equal columns.
            if (widths.Length == columns)
            {
                table.SetWidths(widths);
            }

            return table;
        }

        /// <summary>
        /// Label + value as a single paragraph (flows across multiple lines).
        /// </summary>
        private Phrase LabeledValue(string label, string? value, Font? valueFont = null)
        {
            // The label is set in the muted small font with a colon, and the value follows in the
            // same phrase so long values wrap right after the label.
            var phrase = new Phrase();
            phrase.Add(new Chunk(label + ": ", _tiny));
            phrase.Add(new Chunk(value ?? string.Empty, valueFont ?? _text));

            return phrase;
        }

        /// <summary>
        /// Code with its description, unless the description is empty or repeats the code.
        /// </summary>
        private static string Combine(string? code, string? text)
        {
            // A blank code gives "-", even if a description exists.
            if (string.IsNullOrWhiteSpace(code))
            {
                return "-";
            }

            // For example, ("Y", "Address match") gives "Y - Address match", while ("Y", "Y") or
            // ("Y", null) gives just "Y".
            if (!string.IsNullOrWhiteSpace(text) && text != code)
            {
                return code + " - " + text;
            }

            return code;
        }

        /// <summary>
        /// Lays out two blocks side by side; each block starts with its heading.
        /// </summary>
        private PdfPTable Pair(PdfPTable left, PdfPTable right)
        {
            // Two equal columns with 12 points of space above the row.
            var tbl = Grid(2, 1, 1);
            tbl.SpacingBefore = 12;

            // Padding on the inner side of each nested block leaves about 20 points between the
            // two columns.
            var l = AsCell(left);
            l.PaddingRight = 10;

            var r = AsCell(right);
            r.PaddingLeft = 10;

            tbl.AddCell(l);
            tbl.AddCell(r);
            return tbl;
        }

        /// <summary>
        /// Heading plus lines; a placeholder when there are no lines.
        /// </summary>
        private PdfPTable Block(string heading, IEnumerable<Phrase?> lines)
        {
            // One-column grid: underlined heading, a 3-point spacer, then one row per line.
            var tbl = Grid(1);

            var title = Cell(heading, _largeBold);
            title.Border = Rectangle.BOTTOM_BORDER;
            title.BorderColorBottom = _border;
            title.BorderWidthBottom = 0.75f;
            title.PaddingBottom = 3;
            tbl.AddCell(title);

            var spacer = Cell(string.Empty, _small);
            spacer.FixedHeight = 3;
            tbl.AddCell(spacer);

            // Enumerating the lines here runs the lazy iterator methods passed in, so their checks
            // happen while this block is built.
            var any = false;

            // Null entries are skipped and do not count toward the placeholder check.
            foreach (var line in lines.Where(line => line != null))
            {
                tbl.AddCell(FixCell(line!));
                any = true;
            }

            // When no line remains, the empty-value label is shown so the heading never stands
            // alone.
            if (!any)
            {
                tbl.AddCell(Cell(_texts.EmptyValue, _tiny));
            }

            return tbl;
        }

        /// <summary>
        /// Order number, date, store and customer on one side; title and print date on the other.
        /// </summary>
        private PdfPTable Header(BulkOrderInfoModel info)
        {
            // Header takes 3:2 of the width: order details on the reading side and the document
            // title on the other.
            var payment = info.Payment;
            var tbl = Grid(2, 3, 2);

            var brand = Grid(1);
            // The order number is formatted into the localized OrderNumber pattern.
            brand.AddCell(Cell(string.Format(_texts.OrderNumber, payment.CustomOrderNumber), _titleFont));
            // Date and time use the current culture's short date and long time formats.
            brand.AddCell(FixCell(LabeledValue(_texts.CreatedOn,
                $"{payment.CreatedOn.ToShortDateString()}, {payment.CreatedOn.ToLongTimeString()}")));

            if (!string.IsNullOrWhiteSpace(payment.StoreName))
            {
                brand.AddCell(FixCell(LabeledValue(_texts.Store, payment.StoreName)));
            }

            // Name and e-mail are joined with ", " after dropping blank parts. For example,
            // ("Ann", "") gives "Ann", and two blanks give "".
            var who = string.Join(", ", new[] { info.CustomerName, info.CustomerEmail }
                .Where(part => !string.IsNullOrWhiteSpace(part)));

            if (!string.IsNullOrEmpty(who))
            {
                var line = LabeledValue(_texts.Customer, who);

                // The order count is added only to an existing customer line and only when it is
                // positive, so it never shows without a customer.
                if (payment.TotalOrders > 0)
                {
                    line.Add(new Chunk("    ", _text));
                    line.Add(new Chunk(_texts.TotalOrders + ": ", _tiny));
                    line.Add(new Chunk(payment.TotalOrders.ToString(), _bold));
                }

                brand.AddCell(FixCell(line));
            }

            tbl.AddCell(AsCell(brand));

            var meta = Grid(1);
            // Title and print date are aligned to the opposite side so they sit at the outer edge
            // in both LTR and RTL.
            meta.AddCell(Cell(_texts.Title, _heading, _alignOpposite));

            if (!string.IsNullOrEmpty(_printedOn))
            {
                meta.AddCell(Cell(string.Format(_texts.Printed, _printedOn), _tiny, _alignOpposite));
            }

            tbl.AddCell(AsCell(meta));

            return tbl;
        }

        /// <summary>
        /// Order, payment and shipping statuses and the order total as labeled tiles.
        /// </summary>
        private PdfPTable Statuses(BulkPaymentModel payment)
        {
            // Four equal-width tiles with 10 points of space above the row.
            var table = Grid(4, 1, 1, 1, 1);
            table.SpacingBefore = 10;

            // Each tile is a one-column grid of label over bold value, wrapped in a boxed cell
            // with 5 points of padding.
            void Tile(string label, string value)
            {
                var tile = Grid(1);
                tile.AddCell(Cell(label, _tiny));
                tile.AddCell(Cell(value, _bold));

                var cell = AsCell(tile);
                cell.Border = Rectangle.BOX;
                cell.BorderColor = _border;
                cell.BorderWidth = 0.75f;
                cell.Padding = 5;

                table.AddCell(cell);
            }

            // The order of these calls sets the tile order: order status, payment status, shipping
            // status, total.
            Tile(_texts.OrderStatus, payment.OrderStatus);
            Tile(_texts.PaymentStatus, payment.PaymentStatus);
            Tile(_texts.ShippingStatus, payment.ShippingStatus);
            Tile(_texts.OrderTotal, payment.OrderTotal);

            return table;
        }

        /// <summary>
        /// Ordered item list with quantities and amounts.
        /// </summary>
        private PdfPTable Items(BulkOrderInfoModel info)
        {
            // Relative widths 6 : 2.2 : 1.6 : 1 : 1.6 (total 12.4) give the name column about 48%
            // of the width.
            var table = Grid(5, 6, 2.2f, 1.6f, 1, 1.6f);
            table.SpacingBefore = 14;
            // Both the section heading row and the column header row repeat at the top when the
            // table runs onto another page.
            table.HeaderRows = 2;

            var heading = Cell(_texts.Products, _largeBold);
            // The heading spans all five columns, so it takes up the whole first row.
            heading.Colspan = 5;
            heading.PaddingBottom = 4;
            table.AddCell(heading);

            // Header cells get a shaded background and 4 points of padding on every side,
            // replacing FixCell's zero side padding.
            void HeaderCell(string text, int align)
            {
                var cell = Cell(text, _bold, align);
                cell.BackgroundColor = _headBack;
                cell.Padding = 4;
                table.AddCell(cell);
            }

            // Body cells get a thin bottom rule and 4 points of padding on every side, so rows are
            // separated by lines only.
            void BodyCell(PdfPCell cell)
            {
                cell.Border = Rectangle.BOTTOM_BORDER;
                cell.BorderColorBottom = _border;
                cell.BorderWidthBottom = 0.5f;
                cell.PaddingTop = 4;
                cell.PaddingBottom = 4;
                cell.PaddingLeft = 4;
                cell.PaddingRight = 4;

                table.AddCell(cell);
            }

            HeaderCell(_texts.ProductName, _horizontalAlign);
            HeaderCell(_texts.Sku, _horizontalAlign);
            HeaderCell(_texts.Price, _alignOpposite);
            HeaderCell(_texts.Quantity, Element.ALIGN_CENTER);
            HeaderCell(_texts.Total, _alignOpposite);

            // Each item adds exactly five cells, which keeps the rows aligned to the five columns.
            foreach (var item in info.Items)
            {
                var name = new Phrase();
                name.Add(new Chunk(item.Name ?? string.Empty, _text));

                // Each attribute goes on its own line under the name in the muted small font. A
                // null attribute list adds nothing.
                foreach (var attr in item.Attributes ?? new List<string>())
                {
                    name.Add(new Chunk("\n" + attr, _tiny));
                }

                BodyCell(FixCell(name));
                BodyCell(Cell(item.Sku, _small));
                BodyCell(Cell(item.UnitPrice, _text, _alignOpposite));
                BodyCell(Cell(item.Quantity.ToString(), _bold, Element.ALIGN_CENTER));
                BodyCell(Cell(item.Total, _text, _alignOpposite));
            }

            return table;
        }

        /// <summary>
        /// Subtotal / discount / shipping / tax / total on the opposite side.
        /// </summary>
        private PdfPTable OrderTotals(BulkOrderInfoModel info)
        {
            // Narrowed to 45% of the width and pushed to the opposite side, with names and values
            // also aligned to that side.
            var table = Grid(2, 3, 2);
            table.WidthPercentage = 45;
            table.HorizontalAlignment = _alignOpposite;
            table.SpacingBefore = 6;

            for (var i = 0; i < info.Totals.Count; i++)
            {
                var (name, value) = info.Totals[i];
                // The grand-total row is found by matching the row name exactly against the
                // OrderTotal label. Only a row whose name equals that label gets bold text and a
                // top rule.
                var total = name == _texts.OrderTotal;

                var nameCell = Cell(name, total ? _bold : _tiny, _alignOpposite);
                var valueCell = Cell(value, total ? _bold : _text, _alignOpposite);
                // Extra left padding keeps the value from touching its label.
                valueCell.PaddingLeft = 8;

                if (total)
                {
                    foreach (var cell in new[] { nameCell, valueCell })
                    {
                        cell.Border = Rectangle.TOP_BORDER;
                        cell.BorderColorTop = _border;
                        cell.BorderWidthTop = 0.75f;
                        cell.PaddingTop = 3;
                    }
                }

                table.AddCell(nameCell);
                table.AddCell(valueCell);
            }

            return table;
        }

        /// <summary>
        /// Provider, card, CVV and AVS lines of the payment summary.
        /// </summary>
        private IEnumerable<Phrase> Payment(BulkPaymentModel payment)
        {
            // The method name is always the first line, even when empty, so the payment block
            // never shows the placeholder.
            yield return new Phrase(payment.PaymentMethod ?? string.Empty, _bold);

            if (!string.IsNullOrWhiteSpace(payment.PaymentSource))
            {
                yield return LabeledValue(_texts.PaymentSource, payment.PaymentSource);
            }

            // Card type and masked number are joined with two spaces, skipping blanks. The line is
            // left out when both are blank.
            var symbols = string.Join("  ", new[] { payment.CardType, payment.MaskedCardNumber }
                .Where(part => !string.IsNullOrWhiteSpace(part)));

            if (!string.IsNullOrEmpty(symbols))
            {
                yield return LabeledValue(_texts.CardNumber, symbols);
            }

            if (!string.IsNullOrWhiteSpace(payment.CardName))
            {
                yield return LabeledValue(_texts.CardName, payment.CardName);
            }

            // The AVS line always appears ("-" when there is no code) and turns bold red when
            // AvsHold is set.
            yield return LabeledValue(_texts.Avs, Combine(payment.AvsCode, payment.AvsText),
                payment.AvsHold
                    ? WithColor(_bold, _bad)
                    : _text);

            // Any CVV2 code other than "M", compared case-insensitively and including a null or
            // empty code, is shown in the amber warning color.
            yield return LabeledValue(_texts.Cvv2, Combine(payment.Cvv2Code, payment.Cvv2Text),
                !string.Equals(payment.Cvv2Code, "M", StringComparison.InvariantCultureIgnoreCase)
                    ? WithColor(_text, _warn)
                    : _text);

            if (!string.IsNullOrWhiteSpace(payment.TransactionId))
            {
                yield return LabeledValue(_texts.Transaction, payment.TransactionId, _small);
            }

            // Capture and void notes are shown only for authorized payments. Other statuses end
            // after the transaction line.
            if (payment.PaymentStatusId == (int)PaymentStatus.Authorized)
            {
                // The capture note appears only when capture is disabled and a reason is given.
                // The reason is appended directly after the localized prefix.
                if (!payment.CanCapture && !string.IsNullOrWhiteSpace(payment.CaptureDisabledReason))
                {
                    yield return new Phrase(_texts.CaptureNotSupported + payment.CaptureDisabledReason,
                        WithColor(_small, _warn));
                }

                if (!payment.CanVoid)
                {
                    yield return new Phrase(_texts.VoidNotSupported, _tiny);
                }

                if (!string.IsNullOrWhiteSpace(payment.LastCaptureError))
                {
                    yield return new Phrase(string.Format(_texts.LastCaptureError, payment.LastCaptureError),
                        WithColor(_small, _bad));
                }
            }
        }

        /// <summary>
        /// Billing address lines with e-mail and phone.
        /// </summary>
        private IEnumerable<Phrase> BillingLines(BulkPaymentModel payment)
        {
            // Address lines come first, as given. The e-mail and phone follow in the small font
            // only when they are not blank.
            foreach (var line in payment.BillingLines ?? new List<string>())
            {
                yield return new Phrase(line, _text);
            }

            if (!string.IsNullOrWhiteSpace(payment.BillingEmail))
            {
                yield return new Phrase(payment.BillingEmail, _small);
            }

            if (!string.IsNullOrWhiteSpace(payment.BillingPhone))
            {
                yield return new Phrase(payment.BillingPhone, _small);
            }
        }

        /// <summary>
        /// Verdict with its notes, then IP, location and mismatch marker.
        /// </summary>
        private IEnumerable<Phrase> Review(BulkPaymentModel payment)
        {
            // Bad verdicts are red, Unknown verdicts are muted, and every other verdict id is
            // green.
            var verdictColor = payment.VerdictId == (int)PaymentVerdict.Bad
                ? _bad
                : payment.VerdictId == (int)PaymentVerdict.Unknown
                    ? _muted
                    : _ok;

            yield return new Phrase(payment.VerdictText ?? string.Empty, WithColor(_bold, verdictColor));

            // Each note is prefixed with "- " and shown in amber.
            foreach (var note in payment.VerdictNotes ?? new List<string>())
            {
                yield return new Phrase("- " + note, WithColor(_small, _warn));
            }

            // Without a customer IP the block ends after the verdict and notes, and no location
            // line is shown.
            if (string.IsNullOrWhiteSpace(payment.CustomerIp))
            {
                yield break;
            }

            yield return LabeledValue(_texts.Ip, payment.CustomerIp);

            // An IP with no known location gets the muted "unknown" line and ends the block.
            if (string.IsNullOrWhiteSpace(payment.IpLocation))
            {
                yield return new Phrase(_texts.IpUnknown, _tiny);

                yield break;
            }

            // IpMismatch 2 marks a country mismatch and 1 a state mismatch. Any other value adds
            // no marker and keeps the plain font.
            var mismatchText = payment.IpMismatch == 2
                ? _texts.IpCountryMismatch
                : payment.IpMismatch == 1
                    ? _texts.IpStateMismatch
                    : null;

            // The location text takes the same color as its marker: red for 2, amber for 1.
            var locationFont = payment.IpMismatch == 2
                ? WithColor(_bold, _bad)
                : payment.IpMismatch == 1
                    ? WithColor(_bold, _warn)
                    : _text;

            var line = new Phrase();
            line.Add(new Chunk(payment.IpLocation, locationFont));

            if (!string.IsNullOrEmpty(mismatchText))
            {
                // The marker is added in parentheses after two spaces, on the same line as the
                // location.
                line.Add(new Chunk("  (" + mismatchText + ")",
                    WithColor(_small, payment.IpMismatch == 2 ? _bad : _warn)));
            }

            yield return line;
        }

        /// <summary>
        /// Shipping address lines of the recipient.
        /// </summary>
        private IEnumerable<Phrase> ShippingLines(BulkPaymentModel payment)
        {
            // The optional recipient summary comes first in bold, then the address lines.
            if (!string.IsNullOrWhiteSpace(payment.ShippingInfo))
            {
                yield return new Phrase(payment.ShippingInfo, _bold);
            }

            foreach (var line in payment.ShippingLines ?? new List<string>())
            {
                yield return new Phrase(line, _text);
            }

            // The zip warning follows the address lines so it appears directly under the address
            // it refers to.
            if (payment.ZipMismatch)
            {
                yield return new Phrase(_texts.ZipDiffers, WithColor(_bold, _warn));
            }

            if (!string.IsNullOrWhiteSpace(payment.ShippingMethod))
            {
                yield return LabeledValue(_texts.ShippingMethod, payment.ShippingMethod);
            }
        }

        /// <summary>
        /// Tracking lines with carrier status.
        /// </summary>
        private IEnumerable<Phrase> ShipmentLines(BulkOrderInfoModel info)
        {
            // One phrase per shipment. An empty shipment list gives no lines, but AddOrder already
            // skips this block in that case.
            foreach (var shipment in info.Shipments)
            {
                var line = new Phrase();
                // Each line starts with "#" and the shipment id, then the tracking number or a
                // muted note when there is none.
                line.Add(new Chunk($"#{shipment.Id}  ", _bold));

                if (string.IsNullOrWhiteSpace(shipment.TrackingNumber))
                {
                    line.Add(new Chunk(_texts.NoTrackingNumber, _tiny));
                }
                else
                {
                    // The carrier is shown only next to an actual tracking number.
                    if (!string.IsNullOrWhiteSpace(shipment.Carrier))
                    {
                        line.Add(new Chunk(shipment.Carrier + "  ", _bold));
                    }

                    line.Add(new Chunk(shipment.TrackingNumber, _text));
                }

                if (!string.IsNullOrWhiteSpace(shipment.State))
                {
                    line.Add(new Chunk("  " + shipment.State, _tiny));
                }

                if (!string.IsNullOrWhiteSpace(shipment.CarrierStatus))
                {
                    // Carrier status is green when delivered and dark otherwise.
                    line.Add(new Chunk("  " + shipment.CarrierStatus + "  ",
                        WithColor(_small, shipment.CarrierStatusDelivered ? _ok : _dark)));
                }

                yield return line;
            }
        }

        /// <summary>
        /// Appends one order to the open document.
        /// </summary>
        private void AddOrder(Document doc, BulkOrderInfoModel info)
        {
            // Elements are added in document flow order. The header, statuses and the two paired
            // sections are always present.
            var payment = info.Payment;

            doc.Add(Header(info));
            doc.Add(Statuses(payment));

            doc.Add(Pair(
                Block(_texts.Payment, Payment(payment)),
                Block(_texts.Review, Review(payment))));

            doc.Add(Pair(
                Block(_texts.BillingAddress, BillingLines(payment)),
                Block(_texts.ShippingAddress, ShippingLines(payment))));

            // Items and totals are skipped when empty, so an order with no lines shows no empty
            // product table.
            if (info.Items.Any())
            {
                doc.Add(Items(info));
            }

            if (info.Totals.Any())
            {
                doc.Add(OrderTotals(info));
            }

            if (!string.IsNullOrWhiteSpace(info.CheckoutAttributes))
            {
                // Splitting on '\n' with trimming also strips a trailing '\r' and drops blank
                // lines. For example, "Gift: Yes\r\n\r\nNote: x" becomes two lines.
                var attributes = Block(_texts.CheckoutAttributes,
                    info.CheckoutAttributes
                        .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .Select(line => new Phrase(line, _text)));

                attributes.SpacingBefore = 12;

                doc.Add(attributes);
            }

            if (info.Shipments.Any())
            {
                var shipments = Block(_texts.Shipments, ShipmentLines(info));
                shipments.SpacingBefore = 12;

                doc.Add(shipments);
            }
        }

        /// <summary>
        /// Generates one page per order.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void Generate(Stream output)
        {
            ArgumentNullException.ThrowIfNull(output);

            // The page size comes from the caller, with 36-point (half-inch) margins on every
            // side.
            var doc = new Document(_pageSize, 36, 36, 36, 36);

            var writer = PdfWriter.GetInstance(doc, output);
            // Closing the document then leaves the caller's stream open, so the caller can still
            // read or rewind it.
            writer.CloseStream = false;
            // The writer-level run direction matches the tables and cells for RTL output.
            writer.RunDirection = _runDirection;

            // The document must be opened before content is added and closed afterwards to finish
            // the PDF.
            doc.Open();

            var first = true;

            foreach (var info in _orders)
            {
                // A page break is forced only between orders, so each order starts on a fresh page
                // and there is no blank first page. A long order can still run over several pages.
                if (!first)
                {
                    doc.NewPage();
                }

                first = false;

                AddOrder(doc, info);
            }

            // Closing writes the finished PDF to the output stream.
            doc.Close();
        }
    }
}
