/*
 * Caches account statements in a SQLite table on the shared locked connection and answers
 * date-bounded queries over them. StatementDate is compared as text against DateUtil.ToSqlDate
 * output, so filters and ordering depend on that format sorting the same way as the dates it
 * encodes. GetList can filter from a date, and GetLastStatement and GetOldestStatement each pick
 * one row per account by StatementDate. SaveList replaces the table with statements de-duplicated
 * by StatementId.
 */
using System.Collections.Generic;
using System.Linq;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using static SQLite.SQLiteConnection;

namespace BralaVik.Data
{
	public class StatementRepository
	{
		readonly SQLite.SQLiteConnectionWithLock _db;

		public StatementRepository(SQLite.SQLiteConnectionWithLock dbConn)
		{
			_db = dbConn;
		}

		public void CreateTable()
		{
			using (_db.Lock())
			{
				_db.CreateTable<Statement>();
			}
		}
	
		public void DropTable()
		{
			using (_db.Lock())
			{
				_db.DropTable<Statement>();
			}
		}

		public IEnumerable<Statement> GetList(string accountNumber, System.DateTime? fromDate)
		{
			using (_db.Lock())
			{
				// Without fromDate every statement for the account is returned; neither branch
				// sorts the results.
				if (fromDate != null)
#pragma warning disable S3876 // Do not change this
					return _db.Query<Statement>("SELECT * FROM [" + typeof(Statement).Name + "] WHERE [AccountNumber] = ?"
						+ " AND " +  $"  StatementDate>='{ DateUtil.ToSqlDate((System.DateTime)fromDate)}'", accountNumber);              
#pragma warning restore S3876 // Do not change this
				return _db.Query<Statement>("SELECT * FROM [" + typeof(Statement).Name + "] WHERE [AccountNumber] = ?", accountNumber);
			}
		}

		public Statement GetById(long statementId)
		{
			using (_db.Lock())
			{

#pragma warning disable S3876 // Do not change this
				// Null when no statement has the id; SaveList keeps ids unique, so SingleOrDefault
				// does not meet two rows.
				var result =  _db.Query<Statement>($"SELECT * FROM [{typeof(Statement).Name}] WHERE [StatementId] = '{statementId}'").SingleOrDefault();
				
#pragma warning restore S3876 // Do not change this
				return result;
			}
		}

		public string GetAccountNumber(long statementId)
		{
			var statement = GetById(statementId);

			// Null both when the statement is missing and when its AccountNumber is null.
			return statement?.AccountNumber;
		}

		public Statement GetLastStatement(string accountNumber)
		{
			using (_db.Lock())
			{
#pragma warning disable S3876 // Do not change this
				return _db.Query<Statement>("SELECT * FROM [" + typeof(Statement).Name + "] WHERE [AccountNumber] = ? ORDER BY StatementDate DESC LIMIT 1", accountNumber).SingleOrDefault();
				
#pragma warning restore S3876 // Do not change this
			}
		}

		public Statement GetOldestStatement(string accountNumber, System.DateTime? fromDate = null)
		{
			// MinValue makes the date bound match every statement, so the call returns the
			// account's earliest one.
			if (fromDate == null)
				fromDate = System.DateTime.MinValue;

			using (_db.Lock())
			{
#pragma warning disable S3876 // Do not change this
				return _db.Query<Statement>("SELECT * FROM [" + typeof(Statement).Name + "]  WHERE [AccountNumber] = ?" + $" AND StatementDate >= '{DateUtil.ToSqlDate((System.DateTime)fromDate)}' ORDER BY StatementDate ASC LIMIT 1", accountNumber).FirstOrDefault();
				
#pragma warning restore S3876 // Do not change this
			}
		}

		public void SaveList(IEnumerable<Statement> statements)
		{
			using (_db.Lock())
			{
				_db.Execute("DELETE FROM [" + typeof(Statement).Name + "]");
				// GroupBy keeps the first statement seen for each StatementId; two with id 7 leave
				// only the earlier one in the list.
				var distinctStatements = statements.GroupBy(s => s.StatementId).Select(g => g.First());

				_db.InsertAll(distinctStatements);
			}
		}
	}
}
