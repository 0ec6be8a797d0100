/*
 * One statement's transactions: its id, balance and date, with the list of history items, which is
 * null until assigned.
 */
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System;
using System.Collections.Generic;

namespace BralaVik.Models
{
    public class TransactionListData
    {
        public long StatementID { get; set; }
        public double StatementBalance { get; set; }
        public DateTime StatementDate { get; set; }
        public List<TransactionHistoryItem> StatementData { get; set; }
    }
}
