# Stand-in for the central service: answers GET api/v1/customers/{client}/tasks from tasks.json and
# prints each POST api/v1/customers/{client}/streams (query, X-Date header, body) as it arrives.
import http.server, pathlib

tasks = pathlib.Path(__file__).with_name("tasks.json").read_bytes()

class Central(http.server.BaseHTTPRequestHandler):
	def answer(self, ok, body=b""):
		self.send_response(200 if ok else 404)
		self.end_headers()
		if ok:
			self.wfile.write(body)

	def do_GET(self):
		self.answer(self.path.startswith("/api/v1/customers/") and self.path.endswith("/tasks"), tasks)

	def do_POST(self):
		body = self.rfile.read(int(self.headers["Content-Length"] or 0)).decode()
		print(f"POST {self.path}\nX-Date: {self.headers['X-Date']}\n{body}\n", flush=True)
		self.answer(self.path.startswith("/api/v1/customers/") and "/streams?" in self.path)

http.server.HTTPServer(("127.0.0.1", 5080), Central).serve_forever()
