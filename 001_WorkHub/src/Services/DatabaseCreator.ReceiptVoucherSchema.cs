/*
 * Creates, when absent, the project receipt voucher table with lookup indexes on its sync code and
 * its receivable code. It issues one SQL batch through TrySql, so any error is discarded. Status,
 * cancellation and soft deletion exist only as columns here; nothing in the schema enforces how
 * they change.
 */
using System.Data.SqlClient;

namespace Work_Hub.Services;

/// <summary>
/// متانة معاملات المشاريع: جدول سندات القبض.
///  • project_receipt_vouchers : سندات القبض للمشاريع — مبلغ وعملة وسعر صرف،
///    طريقة الدفع (نقداً/شيك/تحويل) وبيانات الشيك والبنك، والمبلغ كتابةً.
/// الحذف تسجيل حذف (is_deleted) والإلغاء بسبب نصى (cancel_reason + cancelled_date).
/// </summary>
public partial class DatabaseCreator
{
    /// <summary>
    /// Repeated calls skip the table and each index once present, and an existing
    /// project_receipt_vouchers table is not altered to match this definition.
    /// </summary>
    public void EnsureReceiptVoucherSchema(SqlConnection conn)
    {
        // The DEFAULTs fill only columns an INSERT omits, and an explicit NULL still wins.
        // amount_base is an ordinary column defaulting to 0, not a computed one, so the writer
        // must store amount × exchange_rate itself, e.g. 100.000 at 2.500000 gives 250.000.
        // IX_rv_code is non-unique, so the database will not reject a repeated RV- code, and
        // IX_rv_receivable also indexes rows whose receivable_code is NULL.
        TrySql(conn, @"
        IF OBJECT_ID(N'project_receipt_vouchers') IS NULL
            CREATE TABLE project_receipt_vouchers (
                code            NVARCHAR(20)   NOT NULL,        -- مفتاح المزامنة RV-00001
                voucher_no      INT            NULL,            -- رقم السند الظاهر (يكمل الدفتر الورقى)
                voucher_date    DATE           NULL,
                project_code    NVARCHAR(20)   NULL,
                receivable_code NVARCHAR(20)   NULL,            -- المستخلص RCV- (اختيارى)
                received_from   NVARCHAR(200)  NULL,
                amount          DECIMAL(18,3)  DEFAULT 0,
                currency_code   NVARCHAR(10)   NULL,
                exchange_rate   DECIMAL(14,6)  DEFAULT 1,
                amount_base     DECIMAL(18,3)  DEFAULT 0,       -- بالعملة الأساسية = amount × exchange_rate
                pay_method      NVARCHAR(15)   DEFAULT N'Cash', -- Cash / Cheque / Transfer
                cheque_no       NVARCHAR(50)   NULL,
                cheque_date     DATE           NULL,
                bank_name       NVARCHAR(150)  NULL,
                being_for       NVARCHAR(500)  NULL,
                amount_words_ar NVARCHAR(600)  NULL,
                amount_words_en NVARCHAR(600)  NULL,
                status          NVARCHAR(15)   DEFAULT N'Active', -- Active / Cancelled
                cancel_reason   NVARCHAR(300)  NULL,
                cancelled_date  DATETIME       NULL,
                share_url       NVARCHAR(400)  NULL,
                notes           NVARCHAR(500)  NULL,
                is_deleted      BIT            DEFAULT 0,
                company_id      INT            NULL,
                created_by      INT            NULL,
                created_date    DATETIME       DEFAULT GETDATE(),
                modified_by     INT            NULL,
                modified_date   DATETIME       NULL,
                Iding           INT            NULL,
                pc_nm           NVARCHAR(35)   NULL,
                Id              INT NOT NULL IDENTITY(1,1) PRIMARY KEY CLUSTERED);
        IF OBJECT_ID(N'project_receipt_vouchers') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_rv_code' AND object_id = OBJECT_ID(N'project_receipt_vouchers'))
            CREATE NONCLUSTERED INDEX IX_rv_code ON project_receipt_vouchers(code);
        IF OBJECT_ID(N'project_receipt_vouchers') IS NOT NULL
           AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_rv_receivable' AND object_id = OBJECT_ID(N'project_receipt_vouchers'))
            CREATE NONCLUSTERED INDEX IX_rv_receivable ON project_receipt_vouchers(receivable_code);");
    }
}
