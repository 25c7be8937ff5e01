/*
 * Wraps one OleDbConnection for running text queries, stored procedures and transactions against a
 * database whose provider, server, credentials and timeout come from an XML file. A constructor
 * loads the file: LoadXMLConfig reads the Connection settings, and CreateStringConnection turns
 * them into the connection string on oCn. Each public command method locks the instance, opens the
 * connection if it is closed, and enlists the command in the current transaction if one is set.
 * Afterwards it closes the connection again unless Connect was called. Stored-procedure calls turn
 * Parameter objects into OleDbParameters and copy output values back into them after the call.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Data;
using System.Data.OleDb;

namespace ZenteDor.General.Core.DataBase
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets code in another application domain use an instance by
	/// reference. One instance holds one connection and at most one open transaction. Each command
	/// method locks on the instance, so calls from several threads run one at a time.
	/// </summary>
	public class DataBase : MarshalByRefObject
	{
        /// <summary>
        /// When true the connection stays open between commands; when false each command method
        /// closes it before returning. Both constructors reset it to false. Connect sets it to true
        /// and Disconnect back to false.
        /// </summary>
        bool isHandledConnected = true;
		#region Enumerations

		/// <summary>
		/// Chooses which connection string layout CreateStringConnection builds.
		/// </summary>
		public enum DataBaseType
		{
			MSAccess,
			MSSql,
			Oracle,
			Sybase,
			DB2,
            localDB
		}

		#endregion

		#region Memberes
		
		private DataBaseType	oDBType;
		private string			strDataSource;
		private string			strInitialCatalog;
		private string			strUserId;
		private string			strPassword;
		protected string		strProvider;
		protected string		strConnection;
		/// <summary>
		/// Created once in each constructor and kept for the object's lifetime; it is opened and
		/// closed repeatedly but never replaced.
		/// </summary>
		protected OleDbConnection oCn;
		/// <summary>
		/// Applied to every OleDbCommand built here; 0, the value when the file has no
		/// CommandTimeOut, means no limit for an OleDbCommand. The data adapters in the query-only
		/// Execute overloads keep their own default instead.
		/// </summary>
		private int				intCommandTimeOut;
		private OleDbTransaction oTran;

		#endregion

		#region Properties
		
		/// <summary>
		/// Get/Set the DataBase type
		/// </summary>
		public DataBaseType DBType
		{
			get 
			{
				return this.oDBType;
			}
			// Changing the type does not rebuild the connection string; that only happens when
			// CreateStringConnection runs.
			set 
			{
				this.oDBType = value;
			}
		}
		
		/// <summary>
		/// Get/Set the connection;
		/// </summary>
		public string ConnectionString
		{
			get 
			{
				return strConnection;
			}
			// OleDbConnection rejects a new connection string while it is open, so set this only
			// while it is closed. A later CreateStringConnection overwrites it.
			set 
			{
				strConnection = value;
				oCn.ConnectionString = value;
			}
		}
    
		#endregion

		#region Contructor, Connect and Disconnect
		
		/// <summary>
		/// With false no configuration is read and the connection string stays empty until
		/// ConnectionString is set; with true the default file in the application base directory is
		/// loaded.
		/// </summary>
		public DataBase(bool loadXMLConfig)
		{
			oCn = new System.Data.OleDb.OleDbConnection();
            this.isHandledConnected = false;
            if(loadXMLConfig) LoadXMLConfig("");
		}

		/// <summary>
		/// Load configurations and open a connection database.
		/// </summary>
		public DataBase(string fileXMLConfig)
		{
			oCn = new OleDbConnection();
            this.isHandledConnected = false;
            LoadXMLConfig(fileXMLConfig);
		}

		/// <summary>
		/// Open a connection to database.
		/// </summary>
		public void Connect()
		{
			// Opens only a closed connection, because Open on an open one throws. Setting the flag
			// afterwards stops every later command from closing the connection until Disconnect.
			if (oCn.State != ConnectionState.Open)
				OpenConnection("");
            this.isHandledConnected = true;
		}

		/// <summary>
		/// Close a database connection.
		/// </summary>
		public void Disconnect()
		{
			// Closing the connection ends any pending transaction, and the reference is cleared so
			// later commands do not try to enlist in it.
			if (oCn.State == ConnectionState.Open) 
			{
                this.isHandledConnected = false;
				oTran = null;
				CloseConnection();
			}
		}
		#endregion

		#region Transaction
		public void StartTransaction()
		{
            // If a command rather than Connect opened the connection, that command has already
            // closed it again, so call Connect first; otherwise the next command would close the
            // connection and end the transaction.
            if (oCn.State != ConnectionState.Open) 
			{
				throw new Exception("Need connection first.");
			}
			// Every command below joins oTran while it is set. A commit, a rollback or Disconnect
			// clears it.
			oTran = oCn.BeginTransaction();
		}

		public void CommitTransaction()
		{
			// Does nothing when no transaction is active or the connection has closed, so a second
			// call has no effect.
			if (oCn.State == ConnectionState.Open && oTran != null)
			{
				oTran.Commit();
				oTran = null;
			}
		}

		public void RollbackTransaction()
		{
			if (oCn.State == ConnectionState.Open && oTran != null)
			{
				oTran.Rollback();
				oTran = null;
			}
		}

		#endregion

		#region Comunication Methods
		
		/// <summary>
		/// Perform select in SQL like
		/// @SQL = "SELECT * FROM XXX WHERE ..."
		/// </summary>
		public DataTable Execute(string query)
		{
			// Returns null both for an empty query and for a query that yields no rows. A null
			// query throws on Equals.
			lock(this)
			{
				// Execute query
				if(query.Equals(""))
					return null;

                DataTable oDt = new DataTable();

				if (oCn.State != ConnectionState.Open)
					OpenConnection("");
				
				// The adapter uses its default command timeout, not intCommandTimeOut.
				OleDbDataAdapter oDa = new OleDbDataAdapter(query,oCn);
                if (oTran != null)
					oDa.SelectCommand.Transaction = oTran;

				oDa.Fill(oDt);

				if(oDt.Rows.Count < 1)
					oDt = null;

				oDa.Dispose();
				oDa = null;

                if (!this.isHandledConnected)
                    CloseConnection();

				return oDt;
			}
		}

        /// <summary>
        /// Returns -1 when the name fails the pattern or the query returns no rows; otherwise it
        /// parses only the first column of the first row. The nested Execute takes the same lock
        /// again, which a Monitor allows for the thread that already holds it.
        /// </summary>
        public long GetNextSequence(string sequence)
        {
            lock (this)
            {
                // Accepts one identifier or schema.identifier, each starting with a letter or
                // underscore and followed by letters, digits, _, $ or #. For example HR.ORDER_SEQ
                // passes, and ORDER_SEQ FROM X fails because of the spaces. Only a name that
                // passes is spliced into the SQL.
                if (sequence == null || !Regex.IsMatch(sequence, @"^[A-Za-z_][A-Za-z0-9_$#]*(\.[A-Za-z_][A-Za-z0-9_$#]*)?$"))
                {
                    return -1;
                }

                // Oracle sequence syntax, for example ORDER_SEQ gives SELECT ORDER_SEQ.nextval
                // FROM DUAL.
                string query = "SELECT " + sequence + ".nextval FROM DUAL";

                DataTable table = this.Execute(query);

                if (table == null)
                {
                    return -1;
                }
                else
                {
                    foreach (DataRow row in table.Rows)
                    {
                        // long.Parse works on the text form, so a non-numeric or fractional value
                        // throws FormatException.
                        return long.Parse(row[0].ToString());
                    }
                    return -1;
                }
            }
        }

        /// <summary>
        /// Runs a stored procedure and copies its rows into a new DataTable whose columns are
        /// created by name only, with the default DataColumn type. When the procedure yields no
        /// rows it returns null, but output values are still copied back.
        /// </summary>
        public DataTable Execute(string procedureName,params Parameter[] parameters)
        {
            try
            {
                lock(this)
                {
                    if (oCn.State != ConnectionState.Open)
					    OpenConnection("");

                    OleDbCommand oCmd = new OleDbCommand(procedureName,oCn);
					
                    if (oTran != null)
						oCmd.Transaction = oTran;
					
                    oCmd.CommandTimeout = intCommandTimeOut;
					oCmd.CommandType = CommandType.StoredProcedure;

					OleDbDataReader odr;
					DataTable oDt;
					OleDbParameter oleParam;

					
					// OLE DB binds stored-procedure parameters by position, so the array order
					// must match the procedure's parameter list.
					for(int i = 0; i < parameters.GetLength(0);i++)
					{
						oleParam = new OleDbParameter(parameters[i].Name,parameters[i].Value);
						SetParameterDirection(oleParam,parameters[i].Direction);
						SetParameterType(oleParam,parameters[i].Type);
						oleParam.Size = parameters[i].Size;
						oCmd.Parameters.Add(oleParam);
					}

					odr = oCmd.ExecuteReader();

					// Checked before reading so that a procedure without rows never creates a
					// table.
					if (odr.HasRows)
						oDt = new DataTable();
					else
					{
						odr.Close();
						// OLE DB sets output values only once the reader is closed.
						for(int i = 0; i < parameters.GetLength(0);i++)
						{
							if(parameters[i].Direction == Parameter.Directions.InOut || parameters[i].Direction == Parameter.Directions.Out)
								parameters[i].Value = oCmd.Parameters[i].Value;
						}
						oCmd.Dispose();
						if (!this.isHandledConnected)
							CloseConnection();
						return null;
					}

					int r = 0;

					while(odr.Read())
					{
						// Column names are taken from the reader while the first row is read, so
						// the columns exist only when there is at least one row.
						if(r == 0)
							for(int i = 0; i < odr.FieldCount; i++)
									oDt.Columns.Add(new DataColumn(odr.GetName(i)));

						DataRow oDr = oDt.NewRow();
						
						for(int i = 0; i < odr.FieldCount;i++)
								oDr[i] = odr[i];
											
						oDt.Rows.Add(oDr);

						r++;
					}

					odr.Close();
					odr = null;

					// Output values are copied back by index, which relies on oCmd.Parameters
					// keeping the order they were added in. OLE DB sets them only once the reader
					// is closed.
					for(int i = 0; i < parameters.GetLength(0);i++)
					{
						if(parameters[i].Direction == Parameter.Directions.InOut || parameters[i].Direction == Parameter.Directions.Out)
							parameters[i].Value = oCmd.Parameters[i].Value;
					}
					oCmd.Dispose();
					oCmd = null;

                    if (!this.isHandledConnected)
                        CloseConnection();

					return oDt;
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }

		/// <summary>
		/// Perform select in SQL like
		/// @SQL = "SELECT * FROM XXX WHERE ..."
		/// </summary>
		public int Execute(string query,DataSet dataset,string dataTableName)
		{
			// Always returns 1. The rows end up in dataset under dataTableName, or no new table is
			// added when nothing came back.
			lock(this)
			{
				DataTable oDt = null;
			
				// Search for DataTable and point to it
				foreach(DataTable dt in dataset.Tables)
				{
					// The loop does not stop at a match, so if several tables match, the last one
					// is used.
					if(dt.TableName == dataTableName)
						oDt = dt;
				}
			
				if (oCn.State != ConnectionState.Open)
					OpenConnection("");
			
				OleDbDataAdapter oDa = new OleDbDataAdapter(query,oCn);
			
                if (oTran != null)
					oDa.SelectCommand.Transaction = oTran;
			
				// A table that is not already in the DataSet is created here and added only if it
				// gets rows. An existing table is refilled in place and stays where it is.
				if(oDt == null)
					oDt = new DataTable(dataTableName);

				// Fill adds to any rows an existing table already holds, so the empty check below
				// counts those rows too.
				oDa.Fill(oDt);
			
				if(oDt.Rows.Count < 1)
				{
					oDt.Dispose();
					oDt = null;
				}
				else if (oDt.DataSet != dataset)
					dataset.Tables.Add(oDt);

				oDa.Dispose();
				oDa = null;

                if (!this.isHandledConnected)
                    CloseConnection();

				return 1;
			}
		}

		/// <summary>
		///  Perform Insert, Delete or Update queries in SQL like
		///  @SQL = "INSERT INTO XXX (...*) VALUES (...*) ..."
		/// or the SQL DELETE query
		/// </summary>
		public long ExecuteInsert(string query)
		{
			// Runs the statement, then reads the last identity value over the same connection and
			// transaction. The row count from the first command is not returned.
			lock(this)
			{
				if (oCn.State != ConnectionState.Open)
					OpenConnection("");
			
				OleDbCommand cmd = new OleDbCommand(query,oCn);
			
				if (oTran != null)
					cmd.Transaction = oTran;
			
				cmd.CommandTimeout = intCommandTimeOut;
				cmd.CommandType = CommandType.Text;

				int result = cmd.ExecuteNonQuery();

				cmd.Dispose();

				// @@IDENTITY is scoped to the connection, so this runs before the connection may
				// be closed below and inside the same transaction.
				cmd = new OleDbCommand("Select @@IDENTITY",oCn);
			
				if (oTran != null)
					cmd.Transaction = oTran;
			
				cmd.CommandTimeout = intCommandTimeOut;
				cmd.CommandType = CommandType.Text;

				object valor = cmd.ExecuteScalar();

				// A null or DBNull result becomes -1. Any other number is converted, for example 42m
				// (SQL Server) or 42 (Access) becomes 42L.
				long lastIdentity = (valor == null || valor == DBNull.Value)?(-1):(Convert.ToInt64(valor));

				cmd.Dispose();
				cmd = null;

                if (!this.isHandledConnected)
                    CloseConnection();

				return lastIdentity;
			}
		}

		/// <summary>
		/// Do a insert, update or delete using a string
		/// </summary>			
		public int ExecuteNonQuery(string query)
		{
			// Returns the row count reported by the provider, which is -1 for statements that do
			// not change rows.
			lock(this)
			{
				if (oCn.State != ConnectionState.Open)
					OpenConnection("");

				OleDbCommand cmd = new OleDbCommand(query,oCn);
			
				if (oTran != null)
					cmd.Transaction = oTran;

				cmd.CommandTimeout = intCommandTimeOut;
				cmd.CommandType = CommandType.Text;

				int result = cmd.ExecuteNonQuery();

				cmd.Dispose();
				cmd = null;

				if (!this.isHandledConnected) CloseConnection();

				return result;
			}
		}

		/// <summary>
		/// Do a insert, update or delete using a stored procedure
		/// </summary>			
		public int ExecuteNonQuery(string procedureName,params Parameter[] parameters)
		{
			// Output values are read right after ExecuteNonQuery and copied back by index, in the
			// order the parameters were added.
			lock(this)
			{
				if (oCn.State != ConnectionState.Open)
					OpenConnection("");

				OleDbCommand cmd = new OleDbCommand(procedureName,oCn);

                if (oTran != null)
                    cmd.Transaction = oTran;

                cmd.CommandTimeout = intCommandTimeOut;
                cmd.CommandType = CommandType.StoredProcedure;

                OleDbParameter oleParam;

                for (int i = 0; i < parameters.GetLength(0); i++)
                {
                    oleParam = new OleDbParameter(parameters[i].Name, parameters[i].Value);
                    SetParameterDirection(oleParam, parameters[i].Direction);
                    SetParameterType(oleParam, parameters[i].Type);
                    oleParam.Size = parameters[i].Size;
                    cmd.Parameters.Add(oleParam);
                }

                int result = cmd.ExecuteNonQuery();

                for (int i = 0; i < parameters.GetLength(0); i++)
                {
                    if (parameters[i].Direction == Parameter.Directions.InOut || parameters[i].Direction == Parameter.Directions.Out)
                        parameters[i].Value = cmd.Parameters[i].Value;
                }

                cmd.Dispose();
                cmd = null;

                if (!this.isHandledConnected) CloseConnection();

				return result;
			}
		}

		/// <summary>
		/// The ExecuteScalar method Executes the query, and returns the first column of 
		/// the first row in the result set returned by the query. Extra columns or rows 
		/// are ignored.
		/// For example:
		/// object obj = ExecuteScalar("SELECT COUNT(*) FROM Usuarios");
		/// int totalRows = int.Parse(obj.ToString());
		/// </summary>
		public object ExecuteScalar(string query)
		{
			// Returns null when the query yields no rows and DBNull.Value when the first cell is
			// NULL, so callers converting the result must check both.
			lock(this)
			{			
				if (oCn.State != ConnectionState.Open)
					OpenConnection("");

				OleDbCommand cmd = new OleDbCommand(query,oCn);
			
				if (oTran != null)
					cmd.Transaction = oTran;
			
				cmd.CommandTimeout = intCommandTimeOut;
				cmd.CommandType = CommandType.Text;

				object result = cmd.ExecuteScalar();
				cmd.Dispose();
				cmd = null;

                if (!this.isHandledConnected)
                    CloseConnection();

				return result;
			}
		}

		/// <summary>
		/// The ExecuteScalar method Executes the query, and returns the first column of 
		/// the first row in the result set returned by the query. Extra columns or rows 
		/// are ignored.
		/// For example:
		/// object obj = ExecuteScalar("STP_SELECT_USER",parameters);
		/// int totalRows = int.Parse(obj.ToString());
		/// </summary>
		public object ExecuteScalar(string procedureName,params Parameter[] parameters)
		{
            lock (this)
            {
                if (oCn.State != ConnectionState.Open)
                    OpenConnection("");

                OleDbCommand cmd = new OleDbCommand(procedureName, oCn);

                if (oTran != null)
                    cmd.Transaction = oTran;

                cmd.CommandTimeout = intCommandTimeOut;
                cmd.CommandType = CommandType.StoredProcedure;

                OleDbParameter oleParam;

                for (int i = 0; i < parameters.GetLength(0); i++)
                {
                    oleParam = new OleDbParameter(parameters[i].Name, parameters[i].Value);
                    SetParameterDirection(oleParam, parameters[i].Direction);
                    SetParameterType(oleParam, parameters[i].Type);
                    oleParam.Size = parameters[i].Size;
                    cmd.Parameters.Add(oleParam);
                }
                object result = cmd.ExecuteScalar();

                // Same by-index copy of Out and InOut values as in the other stored-procedure
                // methods.
                for (int i = 0; i < parameters.GetLength(0); i++)
                {
                    if (parameters[i].Direction == Parameter.Directions.InOut || parameters[i].Direction == Parameter.Directions.Out)
                        parameters[i].Value = cmd.Parameters[i].Value;
                }

                cmd.Dispose();
                cmd = null;

                if (!this.isHandledConnected)
                    CloseConnection();

                return result;
            }
		}

		#endregion

		#region Private Methods
		
		/// <summary>
		/// Every caller passes an empty string, so the connection string already on oCn is used.
		/// Open throws if that string is empty or the server cannot be reached. Callers check the
		/// state first because Open on an open connection throws too.
		/// </summary>
		private void OpenConnection(string connectionString)
		{
			lock(this)
			{
				if(connectionString != null && connectionString != "")
				{
					oCn.ConnectionString = connectionString;
				}

				oCn.Open();
			}
		}

		/// <summary>
		/// Any exception from Close is discarded, so a command method still returns its result.
		/// </summary>
		private void CloseConnection()
		{
			lock(this)
			{
				if(oCn.State == ConnectionState.Open)
				{
					try
					{
						oCn.Close();
					}
					catch(Exception )
					{
					}
				}
			}
		}

		/// <summary>
		/// An empty path means the default configuration file in the application's base directory.
		/// Load failures are rethrown as a plain Exception that carries only the inner message.
		/// Settings come from the children of the first Connection element, and unknown names are
		/// ignored. A setting that is absent keeps its previous value: null for the strings, 0 for
		/// the timeout.
		/// </summary>
		private void LoadXMLConfig(string filePath)
		{
			lock(this)
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, references in the document to external resources such as DTDs
				// are not fetched.
				xmlDoc.XmlResolver = null;
				if(filePath != "")
				{
					try
					{
						xmlDoc.Load(filePath);
					}
					catch(Exception e)
					{
						throw new Exception("Cannot load xml configuration file. Error is: \n"+
							e.Message.ToString());
					}
				}
				else
				{
                    try
                    {
                        xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "ZenteDor.General.Core.DataBase.Configuration.xml");
                    }
					catch(Exception e)
					{
						throw new Exception("Cannot load xml configuration file. Error is: \n"+
							e.Message.ToString());
					}
				}

				System.Xml.XmlElement elmRoot = xmlDoc.DocumentElement;
				System.Xml.XmlNodeList uCol = elmRoot.GetElementsByTagName("Connection");
				System.Xml.XmlNode cNode = uCol.Item(0);

				foreach(XmlNode xn in cNode.ChildNodes)
				{					
					switch(xn.Name)
					{
						case "Provider":		this.strProvider 			= xn.InnerText;			break;
						case "DataSource":		this.strDataSource 			= xn.InnerText;			break;
						case "InitialCatalog":	this.strInitialCatalog 		= xn.InnerText;			break;
						case "UserId":			this.strUserId 				= xn.InnerText;			break;
						case "Password":
                            try
                            {
                                // The stored text is Base64 of the UTF-8 password. If decoding
                                // fails, the error is logged and strPassword keeps its old value,
                                // so the connection string is built without it.
                                strPassword = Encoding.UTF8.GetString(new Base64().decode(xn.InnerText));
                            }
                            catch (Exception ex)
                            {
                                // Logging is switched on only for this one write, then the
                                // previous setting is restored.
                                bool log_aux = ZenteDor.General.Core.DEBUG.isLogging();
                                ZenteDor.General.Core.DEBUG.setLoggin(true);
                                new ZenteDor.General.Core.Logger("ZenteDor.Database").Write("Error getting password from configuratio file:" + ex + "\nRemember, Password must be blinding by ZenteDor.BlindingPassword.exe");
                                ZenteDor.General.Core.DEBUG.setLoggin(log_aux);
                            }
                            break;
						case "DataBaseType":	this.oDBType = this.SelectDBType(xn.InnerText); break;
						// int.Parse throws on text that is not a whole number, leaving the method
						// before the connection string is built.
						case "CommandTimeOut":	this.intCommandTimeOut = int.Parse(xn.InnerText);break;
						default: break;
					}
				}
				
				xmlDoc = null;

				// Ative the connection
				this.CreateStringConnection();

			}
		}

		/// <summary>
		/// Maps the codes 1 to 5 from the file; any other text, including an empty element, falls
		/// back to MSSql. No code maps to DB2, so DB2 can only be set through DBType.
		/// </summary>
		private DataBaseType SelectDBType(string type)
		{
			DataBaseType dbType;

			switch(type)
			{
				case "1":  dbType = DataBaseType.MSAccess; break;
				case "2":  dbType = DataBaseType.MSSql;	   break;
				case "3":  dbType = DataBaseType.Oracle;   break;
				case "4":  dbType = DataBaseType.Sybase;   break;
                case "5": dbType = DataBaseType.localDB; break;
                default:   dbType = DataBaseType.MSSql;    break;
			}

			return dbType;
		}
		
		/// <summary>
		/// Example: provider P, source S, catalog C, user U and password W give Provider = P;Data
		/// Source = S;Initial Catalog = C;User Id = U;Password = W;. Oracle leaves out Initial
		/// Catalog, and DB2 always writes UID and PWD. localDB ignores the provider and credentials
		/// and uses Windows authentication.
		/// </summary>
		protected void CreateStringConnection()
		{
			switch(oDBType)
			{
				case DataBaseType.MSAccess:
				case DataBaseType.MSSql:
				case DataBaseType.Sybase:
					// I'm putting the same for this connections, because the 
					// connection string is the default to others connections.
					// But if you need you can override this class, or simply copy the code
					// to implement a new selection in the switch.

					strConnection  = "Provider = " + this.strProvider	+ ";";
					strConnection +=  "Data Source = " + this.strDataSource + ";";
					strConnection +=  "Initial Catalog = " + this.strInitialCatalog + ";";
					
					// Only an empty string skips the credentials. A UserId element that was never
					// read leaves strUserId null, which is not equal to empty, so User Id and
					// Password are written with empty values.
					if(strUserId != "")
					{
						strConnection +=         "User Id = " + this.strUserId	+ ";";
						strConnection +=     "Password = " + this.strPassword	+ ";";
					}

					break;
				case DataBaseType.Oracle:
					
					strConnection  = "Provider = " + this.strProvider	+ ";";
					strConnection +=  "Data Source = " + this.strDataSource + ";";

					if(strUserId != "")
					{
						strConnection +=         "User Id = " + this.strUserId	+ ";";
						strConnection +=     "Password = " + this.strPassword	+ ";";
					}
					break;
                case DataBaseType.DB2:

                    strConnection = "Provider=" + this.strProvider + ";Data Source=" + this.strDataSource + 
                        ";UID=" + this.strUserId + ";PWD=" + this.strPassword + ";";
                    break;

                case DataBaseType.localDB:

                    strConnection = "Provider=SQLNCLI11;Data Source=" +
                        this.strDataSource + ";Initial Catalog = " + this.strInitialCatalog + ";Persist Security Info=False;Integrated Security=SSPI";
                    break;
                default: break;
			}

			oCn.ConnectionString = strConnection;
		}

		private void SetParameterDirection(OleDbParameter oleParam,Parameter.Directions direction)
		{
			switch(direction)
			{
				case Parameter.Directions.In:
						oleParam.Direction = ParameterDirection.Input;
					break;
				case Parameter.Directions.InOut:
						oleParam.Direction = ParameterDirection.InputOutput;
					break;
				case Parameter.Directions.Out:
						oleParam.Direction = ParameterDirection.Output;
					break;
				case Parameter.Directions.Return:
						oleParam.Direction = ParameterDirection.ReturnValue;
					break;
			}
		}

		private void SetParameterType(OleDbParameter oleParam,Parameter.Types type)
		{
			switch(type)
			{
				case Parameter.Types.Boolean:
						oleParam.OleDbType = OleDbType.Boolean;
					break;
				case Parameter.Types.Char:
						oleParam.OleDbType = OleDbType.Char;
					break;
				case Parameter.Types.Currency:
						// Currency is sent as a Double, so values pass through binary floating
						// point rather than a fixed-point type.
						oleParam.OleDbType = OleDbType.Double;
					break;
				case Parameter.Types.Date:
						oleParam.OleDbType = OleDbType.Date;
					break;
				case Parameter.Types.Decimal:
						oleParam.OleDbType = OleDbType.Decimal;
					break;
				case Parameter.Types.Numeric:
						oleParam.OleDbType = OleDbType.Numeric;
					break;
				case Parameter.Types.Single:
						oleParam.OleDbType = OleDbType.Single;
					break;
				case Parameter.Types.Varchar:
						oleParam.OleDbType = OleDbType.VarChar;
					break;
			}
		}
		#endregion

	}
}
